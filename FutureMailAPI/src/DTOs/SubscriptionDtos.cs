namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// 订阅响应DTO
    /// </summary>
    public class SubscriptionResponseDto
    {
        /// <summary>
        /// 订阅计划
        /// </summary>
        public SubscriptionPlan Plan { get; set; }

        /// <summary>
        /// 剩余发送次数
        /// </summary>
        public int RemainingMails { get; set; }

        /// <summary>
        /// 附件大小限制（字节）
        /// </summary>
        public long MaxAttachmentSize { get; set; }

        /// <summary>
        /// 过期日期
        /// </summary>
        public DateTime? ExpireDate { get; set; }

        /// <summary>
        /// 功能特性
        /// </summary>
        public SubscriptionFeaturesDto Features { get; set; } = new();
    }

    /// <summary>
    /// 订阅功能特性DTO
    /// </summary>
    public class SubscriptionFeaturesDto
    {
        /// <summary>
        /// Each flag defaults to false, so a SubscriptionFeaturesDto created with new() reports
        /// every feature as off, including the instance that SubscriptionResponseDto.Features
        /// starts with. Only flags that are explicitly set to true show up as enabled.
        /// </summary>
        public bool AdvancedTriggers { get; set; }
        public bool CustomCapsules { get; set; }
        public bool AIAssistant { get; set; }
        public bool UnlimitedStorage { get; set; }
        public bool PriorityDelivery { get; set; }
    }
}
