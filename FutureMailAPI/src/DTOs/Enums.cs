/*
 * Defines the fixed option sets for emotions, predictions, recipients, sentiment, triggers, and
 * the writing assistant's mode, length and tone. Every member has an explicit number, so adding or
 * reordering members keeps existing numbers. Changing a number changes what any stored or sent
 * integer maps to.
 */
namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// 情绪类型枚举
    /// </summary>
    public enum EmotionType
    {
        /// <summary>
        /// As in every enum here, zero is the default value, so an unset EmotionType field reads as
        /// HAPPY.
        /// </summary>
        HAPPY = 0,
        SAD = 1,
        HOPEFUL = 2,
        NOSTALGIC = 3,
        EXCITED = 4,
        ANXIOUS = 5,
        GRATEFUL = 6,
        CONFUSED = 7
    }

    /// <summary>
    /// 预测类型枚举
    /// </summary>
    public enum PredictionType
    {
        CAREER = 0,
        RELATIONSHIP = 1,
        HEALTH = 2,
        FINANCIAL = 3,
        PERSONAL_GROWTH = 4
    }

    /// <summary>
    /// 收件人类型枚举
    /// </summary>
    public enum RecipientTypeEnum
    {
        SELF = 0,
        SPECIFIC = 1,
        PUBLIC = 2
    }

    /// <summary>
    /// 情感倾向枚举
    /// </summary>
    public enum SentimentType
    {
        POSITIVE = 0,
        NEUTRAL = 1,
        NEGATIVE = 2,
        MIXED = 3
    }

    /// <summary>
    /// 触发类型枚举
    /// </summary>
    public enum TriggerTypeEnum
    {
        TIME = 0,
        LOCATION = 1,
        EVENT = 2
    }

    /// <summary>
    /// 写作助手类型枚举
    /// </summary>
    public enum WritingAssistantType
    {
        OUTLINE = 0,
        DRAFT = 1,
        COMPLETE = 2
    }

    /// <summary>
    /// 写作长度枚举
    /// </summary>
    public enum WritingLength
    {
        SHORT = 0,
        MEDIUM = 1,
        LONG = 2
    }

    /// <summary>
    /// 写作语气枚举
    /// </summary>
    public enum WritingTone
    {
        FORMAL = 0,
        CASUAL = 1,
        EMOTIONAL = 2,
        INSPIRATIONAL = 3
    }
}
