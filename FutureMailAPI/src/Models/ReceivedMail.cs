/*
 * Records that a sent mail reached one recipient and tracks its read and reply state. ReadAt and
 * ReplyMailId are nullable, so rows for unread or unanswered mail can leave them empty.
 */
namespace FutureMailAPI.Models
{
    /// <summary>
    /// 收到的邮件
    /// </summary>
    public class ReceivedMail
    {
        public int Id { get; set; }
        public int SentMailId { get; set; }
        public SentMail SentMail { get; set; } = null!;
        public int RecipientId { get; set; }
        public DateTime ReceivedAt { get; set; }
        public bool IsRead { get; set; }
        public DateTime? ReadAt { get; set; }
        public bool IsReplied { get; set; }
        public int? ReplyMailId { get; set; }
    }
}
