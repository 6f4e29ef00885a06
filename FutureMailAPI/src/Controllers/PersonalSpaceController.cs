/*
 * Serves the personal space data under api/v1/PersonalSpace, because the [controller] route token
 * takes the class name without its Controller suffix. Its four read-only actions (timeline,
 * statistics, subscription and profile) all share one shape. Each resolves the caller through
 * GetCurrentUserId and answers 401 when the id is zero or below. It then calls the matching
 * IPersonalSpaceService method and returns 200 or 400 from the ApiResponse Success flag. Any
 * exception is logged and answered with 500.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Mvc;

namespace FutureMailAPI.Controllers
{
    /// <summary>
    /// 个人空间控制器
    /// </summary>
    [ApiController]
    [Route("api/v1/[controller]")]
    public class PersonalSpaceController : BaseController
    {
        private readonly IPersonalSpaceService _personalSpaceService;
        /// <summary>
        /// Used in every action's catch block to record the exception before the 500 reply.
        /// </summary>
        private readonly ILogger<PersonalSpaceController> _logger;

        public PersonalSpaceController(IPersonalSpaceService personalSpaceService, ILogger<PersonalSpaceController> logger)
        {
            _personalSpaceService = personalSpaceService;
            _logger = logger;
        }

        /// <summary>
        /// 获取时间线
        /// </summary>
        /// <param name="type">时间线类型</param>
        /// <param name="startDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <returns>时间线数据</returns>
        [HttpGet("timeline")]
        public async Task<IActionResult> GetTimeline(
            [FromQuery] TimelineType type = TimelineType.ALL,
            [FromQuery] DateTime? startDate = null,
            [FromQuery] DateTime? endDate = null)
        {
            // Without a type query parameter, the timeline covers TimelineType.ALL. Both dates are
            // optional and are passed through unchanged, so an open or reversed range is left to
            // the service.
            try
            {
                var userId = GetCurrentUserId();

                if (userId <= 0)
                {
                    return Unauthorized(ApiResponse<object>.ErrorResult("无效的用户令牌"));
                }

                // The separate query parameters are packaged into the single TimelineQueryDto that
                // the service method takes.
                var query = new TimelineQueryDto
                {
                    Type = type,
                    StartDate = startDate,
                    EndDate = endDate
                };

                var result = await _personalSpaceService.GetTimelineAsync(userId, query);

                // Success gives 200 with the service's response; any other result is returned as
                // 400 with the same body.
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

        /// <summary>
        /// 获取统计数据
        /// </summary>
        /// <returns>统计数据</returns>
        [HttpGet("statistics")]
        public async Task<IActionResult> GetStatistics()
        {
            try
            {
                var userId = GetCurrentUserId();

                if (userId <= 0)
                {
                    return Unauthorized(ApiResponse<object>.ErrorResult("无效的用户令牌"));
                }

                // Statistics need only the user id, so no query object is built.
                var result = await _personalSpaceService.GetStatisticsAsync(userId);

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

        /// <summary>
        /// 获取订阅信息
        /// </summary>
        /// <returns>订阅信息</returns>
        [HttpGet("subscription")]
        public async Task<IActionResult> GetSubscription()
        {
            try
            {
                var userId = GetCurrentUserId();

                if (userId <= 0)
                {
                    return Unauthorized(ApiResponse<object>.ErrorResult("无效的用户令牌"));
                }

                // Like statistics, subscription takes no parameters beyond the caller's id.
                var result = await _personalSpaceService.GetSubscriptionAsync(userId);

                if (result.Success)
                {
                    return Ok(result);
                }

                return BadRequest(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "获取订阅信息时发生错误");
                return StatusCode(500, ApiResponse<SubscriptionResponseDto>.ErrorResult("服务器内部错误"));
            }
        }

        /// <summary>
        /// 获取用户资料
        /// </summary>
        /// <returns>用户资料</returns>
        [HttpGet("profile")]
        public async Task<IActionResult> GetUserProfile()
        {
            try
            {
                var userId = GetCurrentUserId();

                if (userId <= 0)
                {
                    return Unauthorized(ApiResponse<object>.ErrorResult("无效的用户令牌"));
                }

                // The profile is looked up by the caller's id alone, so a user can read only their
                // own profile through this route.
                var result = await _personalSpaceService.GetUserProfileAsync(userId);

                if (result.Success)
                {
                    return Ok(result);
                }

                return BadRequest(result);
            }
            catch (Exception ex)
            {
                // The error is logged with its exception, and the client receives only the generic
                // 500 message.
                _logger.LogError(ex, "获取用户资料时发生错误");
                return StatusCode(500, ApiResponse<UserProfileResponseDto>.ErrorResult("服务器内部错误"));
            }
        }
    }
}
