/*
 * Handles notification endpoints under api/v1/notification: registering a device and reading the
 * caller's notification settings. Both actions resolve the user via GetCurrentUserId and answer
 * 401 when it is zero or below. They then delegate to INotificationService and map its Success
 * flag to 200 or 400. Any exception is logged and answered with 500.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Mvc;

namespace FutureMailAPI.Controllers
{
    /// <summary>
    /// 通知控制器
    /// </summary>
    [ApiController]
    [Route("api/v1/notification")]
    public class NotificationController : BaseController
    {
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Used in the catch blocks to record exceptions before answering 500.
        /// </summary>
        private readonly ILogger<NotificationController> _logger;

        public NotificationController(INotificationService notificationService, ILogger<NotificationController> logger)
        {
            _notificationService = notificationService;
            _logger = logger;
        }

        /// <summary>
        /// 注册/更新通知设备
        /// </summary>
        /// <param name="request">设备信息</param>
        /// <returns>注册结果</returns>
        [HttpPost("device")]
        public async Task<IActionResult> RegisterDevice([FromBody] NotificationDeviceRequestDto request)
        {
            // A null request body would throw at the field check below and surface as 500 through
            // the catch.
            try
            {
                var userId = GetCurrentUserId();
                
                if (userId <= 0)
                {
                    return Unauthorized(ApiResponse<object>.ErrorResult("无效的用户令牌"));
                }

                // 验证请求数据
                if (string.IsNullOrEmpty(request.DeviceType) || string.IsNullOrEmpty(request.DeviceToken))
                {
                    // Only null or empty strings are rejected. Whitespace-only values still reach
                    // the service.
                    return BadRequest(ApiResponse<object>.ErrorResult("设备类型和设备令牌不能为空"));
                }

                // Runs only after the caller and both required fields have passed the checks
                // above.
                var result = await _notificationService.RegisterDeviceAsync(userId, request);
                
                if (result.Success)
                {
                    return Ok(result);
                }

                return BadRequest(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "注册设备时发生错误");
                return StatusCode(500, ApiResponse<NotificationDeviceResponseDto>.ErrorResult("服务器内部错误"));
            }
        }

        /// <summary>
        /// 获取用户通知设置
        /// </summary>
        /// <returns>通知设置信息</returns>
        [HttpGet("settings")]
        public async Task<IActionResult> GetNotificationSettings()
        {
            try
            {
                var userId = GetCurrentUserId();
                
                if (userId <= 0)
                {
                    return Unauthorized(ApiResponse<object>.ErrorResult("无效的用户令牌"));
                }

                // Needs only the user id; the whole settings lookup happens in the service.
                var result = await _notificationService.GetNotificationSettingsAsync(userId);
                
                if (result.Success)
                {
                    return Ok(result);
                }

                return BadRequest(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "获取通知设置时发生错误");
                return StatusCode(500, ApiResponse<NotificationSettingsDto>.ErrorResult("服务器内部错误"));
            }
        }
    }
}
