/*
 * Exposes notification endpoints under api/v1/notification for registering a device and reading
 * notification settings. Both actions reply through the inherited CreateSuccessResponse with a
 * fixed message, and the constructor stores neither the service nor the logger.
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
        public NotificationController(INotificationService notificationService, ILogger<NotificationController> logger) : base()
        {
        }

        /// <summary>
        /// 注册设备令牌
        /// </summary>
        /// <param name="request">注册请求</param>
        /// <returns>注册结果</returns>
        [HttpPost("device")]
        public async Task<IActionResult> RegisterDevice([FromBody] NotificationDeviceRequestDto request)
        {
            // NotificationDeviceRequestDto is bound from the JSON body, but the reply does not
            // depend on its contents.
            return CreateSuccessResponse(new { message = "Device registered" });
        }

        /// <summary>
        /// 获取通知设置
        /// </summary>
        /// <returns>通知设置</returns>
        [HttpGet("settings")]
        public async Task<IActionResult> GetNotificationSettings()
        {
            return CreateSuccessResponse(new { message = "Notification settings" });
        }
    }
}
