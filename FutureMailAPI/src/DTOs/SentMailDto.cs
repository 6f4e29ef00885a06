using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace FutureMailAPI.DTOs;

/// <summary>
/// 创建时间胶囊请求DTO
/// </summary>
public class SentMailCreateDto
{
    /// <summary>
    /// 邮件标题
    /// </summary>
    [Required(ErrorMessage = "标题是必填项")]
    [StringLength(200, ErrorMessage = "标题长度不能超过200个字符")]
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// 邮件内容
    /// </summary>
    [Required(ErrorMessage = "内容是必填项")]
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// 收件人类型: 0-自己 1-指定邮箱 2-公开
    /// </summary>
    [Required(ErrorMessage = "收件人类型是必填项")]
    [Range(0, 2, ErrorMessage = "收件人类型必须是0、1或2")]
    public int RecipientType { get; set; }

    /// <summary>
    /// 收件人邮箱 (当RecipientType为1时必填)
    /// </summary>
    public string? RecipientEmail { get; set; }

    /// <summary>
    /// 计划投递时间
    /// </summary>
    [Required(ErrorMessage = "投递时间是必填项")]
    public DateTime DeliveryTime { get; set; }

    /// <summary>
    /// 触发条件类型: 0-时间 1-事件 2-时间+事件
    /// </summary>
    [Required(ErrorMessage = "触发条件类型是必填项")]
    [Range(0, 2, ErrorMessage = "触发条件类型必须是0、1或2")]
    public int TriggerType { get; set; } = 0;

    /// <summary>
    /// 触发细节详情
    /// </summary>
    public string? TriggerDetails { get; set; }

    /// <summary>
    /// 附件信息 (文件ID列表)
    /// </summary>
    public string? Attachments { get; set; }

    /// <summary>
    /// 是否加密
    /// </summary>
    public bool IsEncrypted { get; set; } = false;

    /// <summary>
    /// 加密密钥
    /// </summary>
    public string? EncryptionKey { get; set; }

    /// <summary>
    /// 胶囊主题样式
    /// </summary>
    [StringLength(50, ErrorMessage = "主题长度不能超过50个字符")]
    public string? Theme { get; set; }
}

/// <summary>
/// 创建时间胶囊请求DTO（兼容前端驼峰命名）
/// </summary>
public class SentMailCreateCompatDto
{
    /// <summary>
    /// 邮件标题
    /// </summary>
    [Required(ErrorMessage = "标题是必填项")]
    [StringLength(200, ErrorMessage = "标题长度不能超过200个字符")]
    public string title { get; set; } = string.Empty;

    /// <summary>
    /// 邮件内容
    /// </summary>
    [Required(ErrorMessage = "内容是必填项")]
    public string content { get; set; } = string.Empty;

    /// <summary>
    /// 收件人类型: 0-自己 1-指定邮箱 2-公开
    /// </summary>
    [Required(ErrorMessage = "收件人类型是必填项")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public RecipientTypeEnum recipientType { get; set; }

    /// <summary>
    /// 收件人邮箱 (当RecipientType为1时必填)
    /// </summary>
    public string? recipientEmail { get; set; }

    /// <summary>
    /// 计划投递时间
    /// </summary>
    [Required(ErrorMessage = "投递时间是必填项")]
    public DateTime sendTime { get; set; }

    /// <summary>
    /// 触发条件类型: 0-时间 1-事件 2-时间+事件
    /// </summary>
    [Required(ErrorMessage = "触发条件类型是必填项")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public TriggerTypeEnum triggerType { get; set; }

    /// <summary>
    /// 触发细节详情
    /// </summary>
    public object? triggerCondition { get; set; }

    /// <summary>
    /// 附件信息 (文件ID列表)
    /// </summary>
    public List<object>? attachments { get; set; }

    /// <summary>
    /// 是否加密
    /// </summary>
    public bool isEncrypted { get; set; } = false;

    /// <summary>
    /// 胶囊主题样式
    /// </summary>
    public string capsuleStyle { get; set; } = "default";

    /// <summary>
    /// 转换为内部使用的DTO
    /// </summary>
    public SentMailCreateDto ToInternalDto()
    {
        // The casts rely on RecipientTypeEnum and TriggerTypeEnum having the numeric values 0–2
        // that SentMailCreateDto's Range checks expect. Reordering the enum members changes the
        // stored meaning.
        var result = new SentMailCreateDto
        {
            Title = title,
            Content = content,
            RecipientType = (int)recipientType,
            RecipientEmail = recipientEmail,
            DeliveryTime = sendTime,
            TriggerType = (int)triggerType,
            IsEncrypted = isEncrypted,
            Theme = capsuleStyle
        };

        // 序列化triggerCondition
        if (triggerCondition != null)
        {
            // Whatever JSON shape the client sent is stored as a string, for example {"event":"x"}
            // becomes "{\"event\":\"x\"}". When it is null, TriggerDetails stays null.
            result.TriggerDetails = System.Text.Json.JsonSerializer.Serialize(triggerCondition);
        }

        // 序列化attachments
        if (attachments != null && attachments.Count > 0)
        {
            // An empty list is treated the same as null, so Attachments stays null rather than
            // becoming "[]".
            result.Attachments = System.Text.Json.JsonSerializer.Serialize(attachments);
        }

        // Validation attributes on SentMailCreateDto are not re-run by this conversion. Only the
        // checks on this compat DTO have applied, so the 50-character Theme limit is not enforced
        // for capsuleStyle here.
        return result;
    }
}

/// <summary>
/// 更新时间胶囊请求DTO
/// </summary>
public class SentMailUpdateDto
{
    /// <summary>
    /// 邮件标题
    /// </summary>
    [StringLength(200, ErrorMessage = "标题长度不能超过200个字符")]
    public string? Title { get; set; }

    /// <summary>
    /// 邮件内容
    /// </summary>
    public string? Content { get; set; }

    /// <summary>
    /// 计划投递时间
    /// </summary>
    public DateTime? DeliveryTime { get; set; }

    /// <summary>
    /// 触发细节详情
    /// </summary>
    public string? TriggerDetails { get; set; }

    /// <summary>
    /// 附件信息 (文件ID列表)
    /// </summary>
    public string? Attachments { get; set; }

    /// <summary>
    /// 胶囊主题样式
    /// </summary>
    public string? Theme { get; set; }
}

/// <summary>
/// 时间胶囊详情响应DTO
/// </summary>
public class SentMailResponseDto
{
    /// <summary>
    /// 邮件ID
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// 发件人ID
    /// </summary>
    public int SenderId { get; set; }

    /// <summary>
    /// 发件人用户名
    /// </summary>
    public string SenderUsername { get; set; } = string.Empty;

    /// <summary>
    /// 邮件标题
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// 邮件内容
    /// </summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// 收件人类型: 0-自己 1-指定邮箱 2-公开
    /// </summary>
    public int RecipientType { get; set; }

    /// <summary>
    /// 收件人类型文本
    /// </summary>
    public string RecipientTypeText { get; set; } = string.Empty;

    /// <summary>
    /// 收件人ID
    /// </summary>
    public int? RecipientId { get; set; }

    /// <summary>
    /// 收件人用户名
    /// </summary>
    public string? RecipientUsername { get; set; }

    /// <summary>
    /// 发送时间
    /// </summary>
    public DateTime SentAt { get; set; }

    /// <summary>
    /// 计划投递时间
    /// </summary>
    public DateTime DeliveryTime { get; set; }

    /// <summary>
    /// 邮件状态: 0-待发送 1-已投递 2-已取消
    /// </summary>
    public int Status { get; set; }

    /// <summary>
    /// 状态文本
    /// </summary>
    public string StatusText { get; set; } = string.Empty;

    /// <summary>
    /// 触发条件类型: 0-时间 1-事件 2-时间+事件
    /// </summary>
    public int TriggerType { get; set; }

    /// <summary>
    /// 触发条件类型文本
    /// </summary>
    public string TriggerTypeText { get; set; } = string.Empty;

    /// <summary>
    /// 触发细节详情
    /// </summary>
    public string? TriggerDetails { get; set; }

    /// <summary>
    /// 附件信息
    /// </summary>
    public string? Attachments { get; set; }

    /// <summary>
    /// 是否加密
    /// </summary>
    public bool IsEncrypted { get; set; }

    /// <summary>
    /// 胶囊主题样式
    /// </summary>
    public string? Theme { get; set; }

    /// <summary>
    /// 距离投递还有多少天
    /// </summary>
    public int DaysUntilDelivery { get; set; }
}

/// <summary>
/// 已收到的时间胶囊邮件响应DTO
/// </summary>
public class ReceivedMailResponseDto
{
    /// <summary>
    /// 分发记录ID
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// 邮件ID
    /// </summary>
    public int SentMailId { get; set; }

    /// <summary>
    /// 邮件标题
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// 邮件内容
    /// </summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// 发件人用户名
    /// </summary>
    public string SenderUsername { get; set; } = string.Empty;

    /// <summary>
    /// 发送时间
    /// </summary>
    public DateTime SentAt { get; set; }

    /// <summary>
    /// 接收时间
    /// </summary>
    public DateTime ReceivedAt { get; set; }

    /// <summary>
    /// 是否已读
    /// </summary>
    public bool IsRead { get; set; }

    /// <summary>
    /// 阅读时间
    /// </summary>
    public DateTime? ReadAt { get; set; }

    /// <summary>
    /// 是否已回复
    /// </summary>
    public bool IsReplied { get; set; }

    /// <summary>
    /// 回复邮件ID（如果已回复）
    /// </summary>
    public int? ReplyMailId { get; set; }

    /// <summary>
    /// 胶囊主题样式
    /// </summary>
    public string? Theme { get; set; }
}

/// <summary>
/// 邮件状态；4 为已撤销
/// </summary>
public enum MailStatusEnum
{
    DRAFT = 0,
    PENDING = 1,
    DELIVERING = 2,
    DELIVERED = 3
}

/// <summary>
/// 邮件列表查询DTO
/// </summary>
public class MailListQueryDto
{
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 10;
    public int? Status { get; set; }
    public int? RecipientType { get; set; }
    public string? Keyword { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
}
