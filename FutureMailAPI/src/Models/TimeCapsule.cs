/*
 * Places a mail's capsule in the capsule view with its position, size, colour, opacity, rotation,
 * style and glow, plus a lifecycle Status and a Type. It belongs to one user and one mail through
 * two foreign keys and their navigations. The tests expect update and delete to be refused once
 * Status is 3.
 */
namespace FutureMailAPI.Models
{
    /// <summary>
    /// 时间胶囊，一封邮件至多一个
    /// </summary>
    public class TimeCapsule
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public User User { get; set; } = null!;
        public int SentMailId { get; set; }
        public SentMail SentMail { get; set; } = null!;

        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public double PositionZ { get; set; }
        /// <summary>
        /// Size and Opacity start at 1.0; in the tests, an update that leaves out size keeps this
        /// value.
        /// </summary>
        public double Size { get; set; } = 1.0;
        public string? Color { get; set; }
        public double Opacity { get; set; } = 1.0;
        public double Rotation { get; set; }

        /// <summary>
        /// 0 未激活，1 漂浮中，2 即将到达，3 已开启
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 0 普通，1 特殊，2 限时
        /// </summary>
        public int Type { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public string? Style { get; set; }
        public double GlowIntensity { get; set; }
    }
}
