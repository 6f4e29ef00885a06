/*
 * Plain data carriers for notifications: a device registration request and its response, per-user
 * settings, a paging query and a single message. None of these classes holds behaviour; defaults
 * come only from property initialisers, such as empty strings and a first page of 10 items.
 */
namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// 通知设备注册请求DTO
    /// </summary>
    public class NotificationDeviceRequestDto
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; } = string.Empty;

        /// <summary>
        /// 设备令牌
        /// </summary>
        public string DeviceToken { get; set; } = string.Empty;
    }

    /// <summary>
    /// 通知设备响应DTO
    /// </summary>
    public class NotificationDeviceResponseDto
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        public string DeviceId { get; set; } = string.Empty;

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; } = string.Empty;

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// 注册时间
        /// </summary>
        public DateTime RegisteredAt { get; set; }
    }

    /// <summary>
    /// 通知设置DTO
    /// </summary>
    public class NotificationSettingsDto
    {
        /// <summary>
        /// A new instance starts with every one of these switches off, so any switch that is not
        /// set stays false.
        /// </summary>
        public bool EmailDelivery { get; set; }
        public bool PushNotification { get; set; }
        public bool InAppNotification { get; set; }
        public bool DeliveryReminder { get; set; }
        public bool ReceivedNotification { get; set; }
        public bool SystemUpdates { get; set; }

        /// <summary>
        /// 免打扰开始时间（HH:mm）
        /// </summary>
        public string QuietHoursStart { get; set; } = string.Empty;

        /// <summary>
        /// 免打扰结束时间（HH:mm）
        /// </summary>
        public string QuietHoursEnd { get; set; } = string.Empty;

        /// <summary>
        /// The quiet-hours flag stands apart from the two time strings. Those strings stay empty
        /// until set, and this class does not parse them or compare start with end.
        /// </summary>
        public bool EnableQuietHours { get; set; }
    }

    /// <summary>
    /// 通知列表查询DTO
    /// </summary>
    public class NotificationListQueryDto
    {
        /// <summary>
        /// 页码
        /// </summary>
        public int Page { get; set; } = 1;

        /// <summary>
        /// 每页大小
        /// </summary>
        public int Size { get; set; } = 10;
    }

    /// <summary>
    /// 通知消息DTO
    /// </summary>
    public class NotificationMessageDto
    {
        /// <summary>
        /// The message Id is a string, while the owning UserId is an int.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public int UserId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        /// <summary>
        /// This is the only nullable field here, so a message may carry no related entity.
        /// </summary>
        public string? RelatedEntityId { get; set; }
        public bool IsRead { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
