/*
 * Serves the signed-in user's statistics. It checks the caller's id, asks the personal space
 * service for that user's figures and maps the outcome to an HTTP status. A non-positive id gives
 * 401, a result with Success false gives 400 with the same body, and any thrown exception is
 * logged and turned into a 500 with a generic message.
 */
using Microsoft.AspNetCore.Mvc;
using FutureMailAPI.Services;
using FutureMailAPI.DTOs;

namespace FutureMailAPI.Controllers
{
    [ApiController]
    [Route("api/v1/statistics")]
    public class StatisticsController : BaseController
    {
        private readonly IPersonalSpaceService _personalSpaceService;
        private readonly ILogger<StatisticsController> _logger;

        public StatisticsController(IPersonalSpaceService personalSpaceService, ILogger<StatisticsController> logger)
        {
            _personalSpaceService = personalSpaceService;
            _logger = logger;
        }

        /// <summary>
        /// 获取统计数据
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetStatistics()
        {
            try
            {
                var userId = GetCurrentUserId();
                if (userId <= 0)
                {
                    return Unauthorized(ApiResponse<object>.ErrorResult("无效的用户令牌"));
                }
                
                var result = await _personalSpaceService.GetStatisticsAsync(userId);
                
                // Success only decides the status code; the whole ApiResponse goes back as the
                // body either way.
                if (result.Success)
                {
                    return Ok(result);
                }
                
                return BadRequest(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "获取统计数据时发生错误");
                return StatusCode(500, ApiResponse<StatisticsResponseDto>.ErrorResult("服务器内部错误"));
            }
        }
    }
}
