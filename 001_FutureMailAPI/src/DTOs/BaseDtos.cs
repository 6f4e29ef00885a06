/*
 * Declares the enums used by DTOs and controllers, among them TimelineType, the query filter of
 * the timeline endpoint.
 */
namespace FutureMailAPI.DTOs;

/// <summary>
/// Members take implicit values from 0 in declaration order, so FREE is 0, PREMIUM is 1 and PRO is
/// 2. Reordering any enum here changes its numbers wherever they are stored or sent.
/// </summary>
public enum SubscriptionPlan
{
    FREE,
    PREMIUM,
    PRO
}

public enum RecipientTypeEnum
{
    SELF,
    SPECIFIC,
    PUBLIC
}

public enum TriggerTypeEnum
{
    TIME,
    LOCATION,
    EVENT
}

public enum AttachmentType
{
    IMAGE,
    VOICE,
    VIDEO,
    DOCUMENT,
    OTHER
}

public enum TimelineEventType
{
    SENT,
    RECEIVED
}

/// <summary>
/// ALL is 0, so it is also default(TimelineType), which matches the timeline endpoint's default
/// filter.
/// </summary>
public enum TimelineType
{
    ALL,
    SENT,
    RECEIVED
}

public enum SentimentType
{
    POSITIVE,
    NEUTRAL,
    NEGATIVE,
    MIXED
}

public enum EmotionType
{
    HAPPY,
    SAD,
    HOPEFUL,
    NOSTALGIC,
    EXCITED,
    ANXIOUS,
    GRATEFUL,
    CONFUSED
}

public enum WritingTone
{
    FORMAL,
    CASUAL,
    EMOTIONAL,
    INSPIRATIONAL
}

public enum WritingLength
{
    SHORT,
    MEDIUM,
    LONG
}

public enum PredictionType
{
    CAREER,
    RELATIONSHIP,
    HEALTH,
    FINANCIAL,
    PERSONAL_GROWTH
}

public enum WritingAssistantType
{
    OUTLINE,
    DRAFT,
    COMPLETE
}
