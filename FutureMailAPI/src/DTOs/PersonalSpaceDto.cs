using System.ComponentModel.DataAnnotations;

namespace FutureMailAPI.DTOs
{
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
