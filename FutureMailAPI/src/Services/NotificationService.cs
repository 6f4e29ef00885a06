/*
 * Answers notification requests for a user by writing an information log entry and returning an
 * already completed task that wraps a success ApiResponse. The only field is the injected logger,
 * so no state is shared between calls and they may come in any order. Device registration and the
 * notification list build fresh DTOs on each call, the settings query returns fixed values, and
 * the other operations report true.
 */
using FutureMailAPI.DTOs;

namespace FutureMailAPI.Services
{
    public class NotificationService : INotificationService
    {
        private readonly ILogger<NotificationService> _logger;

        public NotificationService(ILogger<NotificationService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The id is "device_" plus the GUID's 32 hex digits, since format "N" drops the hyphens,
        /// so two calls never share an id. Because the method is not async, a null request throws
        /// NullReferenceException directly to the caller instead of yielding a faulted task.
        /// </summary>
        public Task<ApiResponse<NotificationDeviceResponseDto>> RegisterDeviceAsync(int userId, NotificationDeviceRequestDto request)
        {
            _logger.LogInformation("Registering device for user {UserId}", userId);

            var response = new NotificationDeviceResponseDto
            {
                DeviceId = "device_" + Guid.NewGuid().ToString("N"),
                DeviceType = request.DeviceType,
                IsActive = true,
                RegisteredAt = DateTime.UtcNow
            };

            // Task.FromResult hands back a completed task, so awaiting callers continue without
            // yielding.
            return Task.FromResult(ApiResponse<NotificationDeviceResponseDto>.SuccessResult(response, "操作成功"));
        }

        public Task<ApiResponse<bool>> UnregisterDeviceAsync(int userId, string deviceId)
        {
            _logger.LogInformation("Unregistering device {DeviceId} for user {UserId}", deviceId, userId);
            return Task.FromResult(ApiResponse<bool>.SuccessResult(true, "操作成功"));
        }

        /// <summary>
        /// The same values come back for every userId.
        /// </summary>
        public Task<ApiResponse<NotificationSettingsDto>> GetNotificationSettingsAsync(int userId)
        {
            _logger.LogInformation("Getting notification settings for user {UserId}", userId);

            var settings = new NotificationSettingsDto
            {
                EmailDelivery = true,
                PushNotification = true,
                InAppNotification = true,
                DeliveryReminder = true,
                ReceivedNotification = true,
                SystemUpdates = false,
                QuietHoursStart = "22:00",
                QuietHoursEnd = "08:00",
                EnableQuietHours = false
            };

            return Task.FromResult(ApiResponse<NotificationSettingsDto>.SuccessResult(settings, "操作成功"));
        }

        public Task<ApiResponse<bool>> UpdateNotificationSettingsAsync(int userId, NotificationSettingsDto settings)
        {
            _logger.LogInformation("Updating notification settings for user {UserId}", userId);
            return Task.FromResult(ApiResponse<bool>.SuccessResult(true, "操作成功"));
        }

        /// <summary>
        /// Page and Size are copied from the query without checks, and a null query throws before
        /// any task exists.
        /// </summary>
        public Task<ApiResponse<NotificationListResponseDto>> GetNotificationsAsync(int userId, NotificationListQueryDto query)
        {
            _logger.LogInformation("Getting notifications for user {UserId}", userId);

            var notifications = new List<NotificationMessageDto>
            {
                new NotificationMessageDto
                {
                    Id = "notif_1",
                    UserId = userId,
                    Title = "Test Notification",
                    Body = "This is a test notification",
                    Type = "Info",
                    RelatedEntityId = "mail_1",
                    IsRead = false,
                    CreatedAt = DateTime.UtcNow.AddDays(-1)
                }
            };

            // Total is taken from the list, which is 1, while UnreadCount is set directly. With
            // Page 3 and Size 20, the response still reports those numbers and carries the one
            // item.
            var response = new NotificationListResponseDto
            {
                Notifications = notifications,
                Total = notifications.Count,
                UnreadCount = 1,
                Page = query.Page,
                Size = query.Size
            };

            return Task.FromResult(ApiResponse<NotificationListResponseDto>.SuccessResult(response, "操作成功"));
        }

        /// <summary>
        /// True is returned for any notificationId, including one that was never listed.
        /// </summary>
        public Task<ApiResponse<bool>> MarkNotificationAsReadAsync(int userId, string notificationId)
        {
            _logger.LogInformation("Marking notification {NotificationId} as read for user {UserId}", notificationId, userId);
            return Task.FromResult(ApiResponse<bool>.SuccessResult(true, "操作成功"));
        }

        public Task<ApiResponse<bool>> MarkAllNotificationsAsReadAsync(int userId)
        {
            _logger.LogInformation("Marking all notifications as read for user {UserId}", userId);
            return Task.FromResult(ApiResponse<bool>.SuccessResult(true, "操作成功"));
        }

        public Task<ApiResponse<bool>> SendNotificationAsync(int userId, NotificationMessageDto notification)
        {
            _logger.LogInformation("Sending notification to user {UserId}", userId);
            return Task.FromResult(ApiResponse<bool>.SuccessResult(true, "操作成功"));
        }
    }
}
