using System.ComponentModel.DataAnnotations;

namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// 统计数据响应DTO
    /// </summary>
    public class StatisticsResponseDto
    {
        /// <summary>
        /// 发送的邮件数量
        /// </summary>
        public int SentCount { get; set; }

        /// <summary>
        /// 收到的邮件数量
        /// </summary>
        public int ReceivedCount { get; set; }

        /// <summary>
        /// 待投递的邮件数量
        /// </summary>
        public int PendingCount { get; set; }

        /// <summary>
        /// 已开启的邮件数量
        /// </summary>
        public int OpenedCount { get; set; }
    }

    /// <summary>
    /// 时间线项目DTO
    /// </summary>
    public class TimelineItemDto
    {
        /// <summary>
        /// 邮件ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 邮件主题
        /// </summary>
        public string Subject { get; set; } = string.Empty;

        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime SentAt { get; set; }

        /// <summary>
        /// 送达时间
        /// </summary>
        public DateTime DeliverAt { get; set; }

        /// <summary>
        /// 是否已送达
        /// </summary>
        public bool IsDelivered { get; set; }

        /// <summary>
        /// 时间线事件类型
        /// </summary>
        public TimelineEventType Type { get; set; }

        /// <summary>
        /// 发件人
        /// </summary>
        public string? SenderName { get; set; }

        /// <summary>
        /// 收件人
        /// </summary>
        public string? RecipientName { get; set; }

        /// <summary>
        /// 是否已读
        /// </summary>
        public bool? IsRead { get; set; }

        /// <summary>
        /// 邮件预览内容
        /// </summary>
        public string? Preview { get; set; }
    }

    /// <summary>
    /// 时间线查询DTO
    /// </summary>
    public class TimelineQueryDto
    {
        /// <summary>
        /// 时间线类型
        /// </summary>
        public TimelineType Type { get; set; } = TimelineType.ALL;

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? EndDate { get; set; }
    }

    /// <summary>
    /// 时间线响应DTO
    /// </summary>
    public class TimelineResponseDto
    {
        /// <summary>
        /// 时间线事件列表
        /// </summary>
        public List<TimelineItemDto> Events { get; set; } = new List<TimelineItemDto>();

        /// <summary>
        /// 总数
        /// </summary>
        public int Total { get; set; }
    }

    /// <summary>
    /// 订阅信息响应DTO
    /// </summary>
    public class SubscriptionResponseDto
    {
        /// <summary>
        /// 订阅计划类型
        /// </summary>
        public SubscriptionPlan Plan { get; set; } = SubscriptionPlan.FREE;

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserId { get; set; }
    }

    /// <summary>
    /// 用户资料响应DTO
    /// </summary>
    public class UserProfileResponseDto
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string Username { get; set; } = string.Empty;

        /// <summary>
        /// 邮箱地址
        /// </summary>
        public string Email { get; set; } = string.Empty;

        /// <summary>
        /// 头像文件ID
        /// </summary>
        public string? Avatar { get; set; }

        /// <summary>
        /// 订阅计划类型
        /// </summary>
        public SubscriptionPlan Plan { get; set; }

        /// <summary>
        /// 注册时间
        /// </summary>
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// 订阅计划枚举
    /// </summary>
    public enum SubscriptionPlan
    {
        /// <summary>
        /// 免费版
        /// </summary>
        FREE = 0,

        /// <summary>
        /// 高级版
        /// </summary>
        PREMIUM = 1,

        /// <summary>
        /// 专业版
        /// </summary>
        PRO = 2
    }

    /// <summary>
    /// 时间线类型枚举
    /// </summary>
    public enum TimelineType
    {
        /// <summary>
        /// 全部事件
        /// </summary>
        ALL = 0,

        /// <summary>
        /// 仅发送的邮件
        /// </summary>
        SENT = 1,

        /// <summary>
        /// 仅收到的邮件
        /// </summary>
        RECEIVED = 2
    }

    /// <summary>
    /// 时间线事件类型枚举
    /// </summary>
    public enum TimelineEventType
    {
        /// <summary>
        /// 发送的邮件
        /// </summary>
        SENT = 0,

        /// <summary>
        /// 收到的邮件
        /// </summary>
        RECEIVED = 1
    }
}
