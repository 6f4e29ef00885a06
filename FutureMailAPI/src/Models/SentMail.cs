/*
 * Holds a mail as written: title and body, sender and optional recipient with their navigations,
 * delivery and send times, status, trigger, attachments, encryption data, theme and its optional
 * time capsule. Recipient type, status and trigger are stored as plain integers, so nothing here
 * stops values outside the documented ones.
 */
namespace FutureMailAPI.Models
{
    /// <summary>
    /// 发送的邮件
    /// </summary>
    public class SentMail
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;

        public int SenderId { get; set; }
        public User Sender { get; set; } = null!;

        /// <summary>
        /// 0 自己，1 指定用户，2 公开
        /// </summary>
        public int RecipientType { get; set; }
        public int? RecipientId { get; set; }
        public User? Recipient { get; set; }

        /// <summary>
        /// The tests use these two times as the ends of a capsule's progress: sent 10 days ago and
        /// due in 30 days gives 0.25.
        /// </summary>
        public DateTime DeliveryTime { get; set; }
        public DateTime SentAt { get; set; }
        /// <summary>
        /// Only CreatedAt gets a default, UTC now at construction; SentAt and DeliveryTime must be
        /// set by whoever creates the mail.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// MailStatusEnum 的值，4 为已撤销
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 0 时间，1 地点，2 事件
        /// </summary>
        public int TriggerType { get; set; }

        /// <summary>
        /// 触发条件与附件均存为JSON文本
        /// </summary>
        public string? TriggerDetails { get; set; }
        public string? Attachments { get; set; }

        public bool IsEncrypted { get; set; }
        public string? EncryptionKey { get; set; }
        public string? Theme { get; set; }

        public TimeCapsule? TimeCapsule { get; set; }
    }
}
