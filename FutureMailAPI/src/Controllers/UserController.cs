/*
 * Serves two read-only views of the signed-in user's data, subscription and profile, both fetched
 * from the personal space service by the caller's id. The id comes only from GetCurrentUserId and
 * never from the request. Both actions share one mapping: a non-positive id gives 401, Success
 * false gives 400, and a thrown exception is logged and gives 500.
 */
using Microsoft.AspNetCore.Mvc;
using FutureMailAPI.Services;
using FutureMailAPI.DTOs;

namespace FutureMailAPI.Controllers
{
    [ApiController]
    [Route("api/v1/user")]
    public class UserController : BaseController
    {
        private readonly IPersonalSpaceService _personalSpaceService;
        private readonly ILogger<UserController> _logger;

        public UserController(IPersonalSpaceService personalSpaceService, ILogger<UserController> logger)
        {
            _personalSpaceService = personalSpaceService;
            _logger = logger;
        }

        /// <summary>
        /// 获取用户订阅信息
        /// </summary>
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
                
                // Any failure the service reports maps to 400; only a thrown exception gives 500.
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
                
                // Same flow as the subscription action. The 500 body is typed as a profile
                // response, while the 401 body uses object.
                var result = await _personalSpaceService.GetUserProfileAsync(userId);
                
                if (result.Success)
                {
                    return Ok(result);
                }
                
                return BadRequest(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "获取用户资料时发生错误");
                return StatusCode(500, ApiResponse<UserProfileResponseDto>.ErrorResult("服务器内部错误"));
            }
        }
    }
}
