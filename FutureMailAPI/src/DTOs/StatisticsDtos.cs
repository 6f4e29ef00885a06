using System.Collections.Generic;

namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// 时间线响应DTO
    /// </summary>
    public class TimelineResponseDto
    {
        /// <summary>
        /// 时间线列表
        /// </summary>
        public List<TimelineDateDto> Timeline { get; set; } = new();
    }

    /// <summary>
    /// 时间线日期DTO
    /// </summary>
    public class TimelineDateDto
    {
        /// <summary>
        /// 日期
        /// </summary>
        public string Date { get; set; } = string.Empty;

        /// <summary>
        /// 事件列表
        /// </summary>
        public List<TimelineEventDto> Events { get; set; } = new();
    }

    /// <summary>
    /// 统计响应DTO
    /// </summary>
    public class StatisticsResponseDto
    {
        /// <summary>
        /// 总发送数
        /// </summary>
        public int TotalSent { get; set; }

        /// <summary>
        /// 总接收数
        /// </summary>
        public int TotalReceived { get; set; }

        /// <summary>
        /// 时间跨度（天）
        /// </summary>
        public int TimeTravelDuration { get; set; }

        /// <summary>
        /// 最常见年份
        /// </summary>
        public int MostCommonYear { get; set; }

        /// <summary>
        /// 最频繁收件人
        /// </summary>
        public string MostFrequentRecipient { get; set; } = string.Empty;

        /// <summary>
        /// 关键词云
        /// </summary>
        public List<KeywordCloudDto> KeywordCloud { get; set; } = new();

        /// <summary>
        /// 月度统计
        /// </summary>
        public List<MonthlyStatsDto> MonthlyStats { get; set; } = new();
    }

    /// <summary>
    /// 关键词云DTO
    /// </summary>
    public class KeywordCloudDto
    {
        /// <summary>
        /// 关键词
        /// </summary>
        public string Word { get; set; } = string.Empty;

        /// <summary>
        /// 出现次数
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 大小比例
        /// </summary>
        public int Size { get; set; }
    }

    /// <summary>
    /// 月度统计DTO
    /// </summary>
    public class MonthlyStatsDto
    {
        /// <summary>
        /// 月份
        /// </summary>
        public string Month { get; set; } = string.Empty;

        /// <summary>
        /// 发送数
        /// </summary>
        public int Sent { get; set; }

        /// <summary>
        /// 接收数
        /// </summary>
        public int Received { get; set; }
    }

    /// <summary>
    /// 时间线事件DTO
    /// </summary>
    public class TimelineEventDto
    {
        public TimelineEventType Type { get; set; }
        public int MailId { get; set; }
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// 时间（HH:mm）
        /// </summary>
        public string Time { get; set; } = string.Empty;

        /// <summary>
        /// 对方用户
        /// </summary>
        public UserInfoDto WithUser { get; set; } = new();

        /// <summary>
        /// 情绪（积极、消极、中性）
        /// </summary>
        public string Emotion { get; set; } = string.Empty;
    }
}
