/*
 * Returns the signed-in user's timeline, filtered by an event type and an optional date range from
 * the query string. The three query values are packed into a TimelineQueryDto and handed with the
 * caller's id to the personal space service. A non-positive id gives 401, Success false gives 400,
 * and a thrown exception is logged and gives 500.
 */
using Microsoft.AspNetCore.Mvc;
using FutureMailAPI.Services;
using FutureMailAPI.DTOs;

namespace FutureMailAPI.Controllers
{
    [ApiController]
    [Route("api/v1/timeline")]
    public class TimelineController : BaseController
    {
        private readonly IPersonalSpaceService _personalSpaceService;
        private readonly ILogger<TimelineController> _logger;

        public TimelineController(IPersonalSpaceService personalSpaceService, ILogger<TimelineController> logger)
        {
            _personalSpaceService = personalSpaceService;
            _logger = logger;
        }

        /// <summary>
        /// 获取时间线数据
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetTimeline([FromQuery] TimelineType type = TimelineType.ALL, [FromQuery] DateTime? startDate = null, [FromQuery] DateTime? endDate = null)
        {
            try
            {
                var userId = GetCurrentUserId();
                if (userId <= 0)
                {
                    return Unauthorized(ApiResponse<object>.ErrorResult("无效的用户令牌"));
                }
                
                // With no query string at all, Type is ALL and both dates are null. Because model
                // binding accepts an enum name or number, ?type=1 and ?type=SENT both give SENT.
                // The dates are forwarded as given, with no ordering check here.
                var query = new TimelineQueryDto
                {
                    Type = type,
                    StartDate = startDate,
                    EndDate = endDate
                };
                
                var result = await _personalSpaceService.GetTimelineAsync(userId, query);
                
                if (result.Success)
                {
                    return Ok(result);
                }
                
                return BadRequest(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "获取时间线时发生错误");
                return StatusCode(500, ApiResponse<TimelineResponseDto>.ErrorResult("服务器内部错误"));
            }
        }
    }
}
