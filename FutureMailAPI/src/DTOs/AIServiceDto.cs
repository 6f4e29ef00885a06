using System.ComponentModel.DataAnnotations;

namespace FutureMailAPI.DTOs;

/// <summary>
/// 写作助手请求DTO
/// </summary>
public class WritingAssistantRequestDto
{
    /// <summary>
    /// 助手类型
    /// </summary>
    [Required(ErrorMessage = "辅助类型是必填项")]
    [EnumDataType(typeof(WritingAssistantType), ErrorMessage = "无效的辅助类型")]
    public WritingAssistantType Type { get; set; }

    /// <summary>
    /// 上下文信息
    /// </summary>
    [StringLength(500, ErrorMessage = "上下文信息长度不能超过500个字符")]
    public string? Context { get; set; }

    /// <summary>
    /// 用户提示
    /// </summary>
    [Required(ErrorMessage = "提示内容是必填项")]
    [StringLength(1000, ErrorMessage = "提示内容长度不能超过1000个字符")]
    public string Prompt { get; set; } = string.Empty;

    /// <summary>
    /// 写作语气
    /// </summary>
    [EnumDataType(typeof(WritingTone), ErrorMessage = "无效的语气类型")]
    public WritingTone Tone { get; set; } = WritingTone.CASUAL;

    /// <summary>
    /// 长度类型
    /// </summary>
    [EnumDataType(typeof(WritingLength), ErrorMessage = "无效的长度类型")]
    public WritingLength Length { get; set; } = WritingLength.MEDIUM;
}

/// <summary>
/// 情感分析请求DTO
/// </summary>
public class SentimentAnalysisRequestDto
{
    /// <summary>
    /// 要分析的内容
    /// </summary>
    [Required(ErrorMessage = "内容是必填项")]
    [StringLength(2000, ErrorMessage = "内容长度不能超过2000个字符")]
    public string Content { get; set; } = string.Empty;
}

/// <summary>
/// 情感分析响应DTO
/// </summary>
public class SentimentAnalysisResponseDto
{
    /// <summary>
    /// 整体情感
    /// </summary>
    public SentimentType Sentiment { get; set; }

    /// <summary>
    /// 置信度 (0-1)
    /// </summary>
    public double Confidence { get; set; }

    /// <summary>
    /// 具体情感分数
    /// </summary>
    public List<EmotionScore> Emotions { get; set; } = new();

    /// <summary>
    /// 关键词
    /// </summary>
    public List<string> Keywords { get; set; } = new();

    /// <summary>
    /// 摘要
    /// </summary>
    public string Summary { get; set; } = string.Empty;
}

/// <summary>
/// 情感分数
/// </summary>
public class EmotionScore
{
    /// <summary>
    /// 情感类型
    /// </summary>
    public EmotionType Type { get; set; }

    /// <summary>
    /// 分数 (0-1)
    /// </summary>
    public double Score { get; set; }
}

/// <summary>
/// 未来预测请求DTO
/// </summary>
public class FuturePredictionRequestDto
{
    /// <summary>
    /// 预测类型
    /// </summary>
    [Required(ErrorMessage = "预测类型是必填项")]
    [EnumDataType(typeof(PredictionType), ErrorMessage = "无效的预测类型")]
    public PredictionType Type { get; set; }

    /// <summary>
    /// 当前状态描述
    /// </summary>
    [Required(ErrorMessage = "预测内容是必填项")]
    [StringLength(1000, ErrorMessage = "预测内容长度不能超过1000个字符")]
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// 预测天数
    /// </summary>
    [Range(1, 365, ErrorMessage = "预测天数必须在1-365之间")]
    public int DaysAhead { get; set; } = 30;
}

/// <summary>
/// 写作助手响应DTO
/// </summary>
public class WritingAssistantResponseDto
{
    public string Content { get; set; } = string.Empty;

    public List<string> Suggestions { get; set; } = new();

    /// <summary>
    /// 预计写作时间（分钟）
    /// </summary>
    public int EstimatedTime { get; set; }
}

/// <summary>
/// 未来预测响应DTO
/// </summary>
public class FuturePredictionResponseDto
{
    public string Prediction { get; set; } = string.Empty;

    /// <summary>
    /// 置信度 (0-1)
    /// </summary>
    public double Confidence { get; set; }

    public List<string> Factors { get; set; } = new();

    public List<string> Suggestions { get; set; } = new();
}
