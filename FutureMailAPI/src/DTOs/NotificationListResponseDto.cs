using System.Collections.Generic;

namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// 通知列表响应DTO
    /// </summary>
    public class NotificationListResponseDto
    {
        /// <summary>
        /// 总数
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// 未读数量
        /// </summary>
        public int UnreadCount { get; set; }

        /// <summary>
        /// 通知列表
        /// </summary>
        public List<NotificationMessageDto> Notifications { get; set; } = new();

        /// <summary>
        /// 当前页码
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// 每页大小
        /// </summary>
        public int Size { get; set; }
    }
}
