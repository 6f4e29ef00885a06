using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// 保存到胶囊DTO
    /// </summary>
    public class SaveToCapsuleDto
    {
        /// <summary>
        /// 标题
        /// </summary>
        [Required(ErrorMessage = "标题是必填项")]
        [StringLength(200, ErrorMessage = "标题长度不能超过200个字符")]
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// 内容
        /// </summary>
        [Required(ErrorMessage = "内容是必填项")]
        public string Content { get; set; } = string.Empty;

        /// <summary>
        /// 收件人类型
        /// </summary>
        [Required(ErrorMessage = "收件人类型是必填项")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public RecipientTypeEnum RecipientType { get; set; }

        /// <summary>
        /// 收件人邮箱（指定人时必填）
        /// </summary>
        public string? RecipientEmail { get; set; }

        /// <summary>
        /// 发送时间（时间触发时必填）
        /// </summary>
        public DateTime? SendTime { get; set; }

        /// <summary>
        /// 触发条件类型
        /// </summary>
        [Required(ErrorMessage = "触发条件类型是必填项")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public TriggerTypeEnum TriggerType { get; set; } = TriggerTypeEnum.TIME;

        /// <summary>
        /// 触发条件（根据类型不同结构不同）
        /// </summary>
        public object? TriggerCondition { get; set; }

        /// <summary>
        /// 附件信息列表
        /// </summary>
        public List<object>? Attachments { get; set; }

        /// <summary>
        /// 是否加密
        /// </summary>
        public bool IsEncrypted { get; set; } = false;

        /// <summary>
        /// 胶囊样式
        /// </summary>
        [Required(ErrorMessage = "胶囊样式是必填项")]
        public string CapsuleStyle { get; set; } = "default";
    }

    /// <summary>
    /// 保存到胶囊响应DTO
    /// </summary>
    public class SaveToCapsuleResponseDto
    {
        /// <summary>
        /// 邮件记录ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 邮件ID
        /// </summary>
        public string MailId { get; set; } = string.Empty;

        /// <summary>
        /// 胶囊ID
        /// </summary>
        public string CapsuleId { get; set; } = string.Empty;

        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// 胶囊邮件列表响应DTO
    /// </summary>
    public class CapsuleMailListResponseDto
    {
        /// <summary>
        /// 邮件ID
        /// </summary>
        public string MailId { get; set; } = string.Empty;

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// 发件人信息
        /// </summary>
        public UserInfoDto Sender { get; set; } = new();

        /// <summary>
        /// 收件人信息
        /// </summary>
        public UserInfoDto Recipient { get; set; } = new();

        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime SendTime { get; set; }

        /// <summary>
        /// 投递时间
        /// </summary>
        public DateTime? DeliveryTime { get; set; }

        /// <summary>
        /// 胶囊样式
        /// </summary>
        public string CapsuleStyle { get; set; } = string.Empty;

        /// <summary>
        /// 是否有附件
        /// </summary>
        public bool HasAttachments { get; set; }

        /// <summary>
        /// 是否加密
        /// </summary>
        public bool IsEncrypted { get; set; }

        /// <summary>
        /// 倒计时（秒）
        /// </summary>
        public int? Countdown { get; set; }
    }

    /// <summary>
    /// 胶囊邮件详情响应DTO
    /// </summary>
    public class CapsuleMailDetailResponseDto
    {
        /// <summary>
        /// 邮件ID
        /// </summary>
        public string MailId { get; set; } = string.Empty;

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// 内容
        /// </summary>
        public string Content { get; set; } = string.Empty;

        /// <summary>
        /// 发件人信息
        /// </summary>
        public UserInfoDto Sender { get; set; } = new();

        /// <summary>
        /// 收件人信息
        /// </summary>
        public UserInfoDto Recipient { get; set; } = new();

        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime SendTime { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 投递时间
        /// </summary>
        public DateTime? DeliveryTime { get; set; }

        /// <summary>
        /// 触发类型
        /// </summary>
        public string TriggerType { get; set; } = string.Empty;

        /// <summary>
        /// 触发条件
        /// </summary>
        public object? TriggerCondition { get; set; }

        /// <summary>
        /// 附件列表
        /// </summary>
        public List<AttachmentDto> Attachments { get; set; } = new();

        /// <summary>
        /// 胶囊样式
        /// </summary>
        public string CapsuleStyle { get; set; } = string.Empty;

        /// <summary>
        /// 是否加密
        /// </summary>
        public bool IsEncrypted { get; set; }

        /// <summary>
        /// 是否可编辑
        /// </summary>
        public bool CanEdit { get; set; }

        /// <summary>
        /// 是否可撤销
        /// </summary>
        public bool CanRevoke { get; set; }
    }

    /// <summary>
    /// 更新胶囊邮件DTO
    /// </summary>
    public class UpdateCapsuleMailDto
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string? Title { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string? Content { get; set; }

        /// <summary>
        /// 收件人类型
        /// </summary>
        public RecipientTypeEnum? RecipientType { get; set; }

        /// <summary>
        /// 收件人邮箱
        /// </summary>
        public string? RecipientEmail { get; set; }

        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime? SendTime { get; set; }

        /// <summary>
        /// 触发条件类型
        /// </summary>
        public TriggerTypeEnum? TriggerType { get; set; }

        /// <summary>
        /// 触发条件
        /// </summary>
        public object? TriggerCondition { get; set; }

        /// <summary>
        /// 附件信息列表
        /// </summary>
        public List<object>? Attachments { get; set; }

        /// <summary>
        /// 是否加密
        /// </summary>
        public bool? IsEncrypted { get; set; }

        /// <summary>
        /// 胶囊样式
        /// </summary>
        public string? CapsuleStyle { get; set; }
    }

    /// <summary>
    /// 发送到未来DTO
    /// </summary>
    public class SendToFutureDto
    {
        /// <summary>
        /// 邮件ID
        /// </summary>
        [Required(ErrorMessage = "邮件ID是必填项")]
        public int MailId { get; set; }

        /// <summary>
        /// 投递时间
        /// </summary>
        [Required(ErrorMessage = "投递时间是必填项")]
        public DateTime DeliveryTime { get; set; }
    }

    /// <summary>
    /// 附件DTO
    /// </summary>
    public class AttachmentDto
    {
        public string Id { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
        public long Size { get; set; }
    }

    /// <summary>
    /// 发送到未来响应DTO
    /// </summary>
    public class SendToFutureResponseDto
    {
        public int MailId { get; set; }
        public string Title { get; set; } = string.Empty;
        public DateTime DeliveryTime { get; set; }
        public string Status { get; set; } = string.Empty;
        public DateTime SentAt { get; set; }
    }
}
