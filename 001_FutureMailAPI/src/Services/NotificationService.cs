/*
 * Answers every notification call (device registration, settings, listing, read marking and
 * sending) with fixed values built in memory, touching no database or delivery channel. Every
 * method returns an already-completed task through Task.FromResult, so nothing awaits I/O. No
 * method reads userId, the device or notification id, or the settings or message it is given. The
 * one exception is GetNotificationsAsync, which echoes the requested page and page size.
 */
using FutureMailAPI.DTOs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FutureMailAPI.Services
{
    /// <summary>
    /// 通知服务实现
    /// </summary>
    public class NotificationService : INotificationService
    {
        #region 设备管理

        /// <summary>
        /// 注册设备
        /// </summary>
        public Task<ApiResponse<NotificationDeviceResponseDto>> RegisterDeviceAsync(int userId, NotificationDeviceRequestDto request)
        {
            // 模拟注册设备
            var responseDto = new NotificationDeviceResponseDto
            {
                DeviceId = "device-12345",
                Status = "registered",
                RegisteredAt = DateTime.Now
            };

            // The same device id comes back on every call, whatever device the request describes.
            // RegisteredAt is local time from DateTime.Now.
            return Task.FromResult(new ApiResponse<NotificationDeviceResponseDto>(200, "设备注册成功", 0, responseDto));
        }

        /// <summary>
        /// 取消设备注册
        /// </summary>
        public Task<ApiResponse<bool>> UnregisterDeviceAsync(int userId, string deviceId)
        {
            // 模拟取消设备注册
            return Task.FromResult(new ApiResponse<bool>(200, "设备注销成功", 0, true));
        }

        #endregion

        #region 通知设置管理

        /// <summary>
        /// 获取通知设置
        /// </summary>
        public Task<ApiResponse<NotificationSettingsDto>> GetNotificationSettingsAsync(int userId)
        {
            // 模拟获取通知设置
            var settings = new NotificationSettingsDto
            {
                PushEnabled = true,
                EmailEnabled = true,
                SmsEnabled = true,
                NotificationTypes = new NotificationTypesDto
                {
                    Arrived = true,
                    ReleaseReminder = true,
                    BankruptcyReminder = true,
                    Activity = false
                }
            };

            // The settings are rebuilt on each call, so an earlier UpdateNotificationSettingsAsync
            // does not change what is returned here. Activity is the only type reported as off.
            return Task.FromResult(new ApiResponse<NotificationSettingsDto>(200, "查询成功", 0, settings));
        }

        /// <summary>
        /// 更新通知设置
        /// </summary>
        public Task<ApiResponse<bool>> UpdateNotificationSettingsAsync(int userId, NotificationSettingsDto settings)
        {
            // 模拟更新通知设置
            return Task.FromResult(new ApiResponse<bool>(200, "更新成功", 0, true));
        }

        #endregion

        #region 通知消息管理

        /// <summary>
        /// 获取通知列表
        /// </summary>
        public Task<ApiResponse<NotificationListResponseDto>> GetNotificationsAsync(int userId, NotificationListQueryDto query)
        {
            // 模拟获取通知列表
            var notificationList = new NotificationListResponseDto
            {
                List = new List<NotificationMessageDto>
                {
                    new NotificationMessageDto
                    {
                        // Each CreatedAt is an offset from the current local time, so the
                        // timestamps shift on every call. SourceId is set only on this first item
                        // and left at its default on the other two.
                        NotificationId = "notif-1",
                        Title = "信件已送达",
                        Content = "您收到一封来自 2月后的i的信",
                        Type = "arrived",
                        SourceType = "mail",
                        SourceId = "12345",
                        DeliveryMethod = "push",
                        ReadStatus = "unread",
                        CreatedAt = DateTime.Now.AddHours(-2)
                    },
                    new NotificationMessageDto
                    {
                        NotificationId = "notif-2",
                        Title = "解封提醒",
                        Content = "有3封信件即将解封",
                        Type = "release_reminder",
                        SourceType = "mail",
                        DeliveryMethod = "email",
                        ReadStatus = "read",
                        CreatedAt = DateTime.Now.AddHours(-5)
                    },
                    new NotificationMessageDto
                    {
                        NotificationId = "notif-3",
                        Title = "系统提醒",
                        Content = "你的订阅将在5天后到期",
                        Type = "bankruptcy_reminder",
                        SourceType = "system",
                        DeliveryMethod = "sms",
                        ReadStatus = "unread",
                        CreatedAt = DateTime.Now.AddHours(-8)
                    }
                },
                Total = 15,
                UnreadCount = 8,
                Page = query.Page,
                PageSize = query.PageSize
            };

            // Total and UnreadCount are fixed and independent of the three items listed. The same
            // three items come back for any page requested.
            return Task.FromResult(new ApiResponse<NotificationListResponseDto>(200, "查询成功", 0, notificationList));
        }

        /// <summary>
        /// 标记通知为已读
        /// </summary>
        public Task<ApiResponse<bool>> MarkNotificationAsReadAsync(int userId, string notificationId)
        {
            // 模拟标记通知为已读
            return Task.FromResult(new ApiResponse<bool>(200, "标记成功", 0, true));
        }

        /// <summary>
        /// 标记所有通知为已读
        /// </summary>
        public Task<ApiResponse<bool>> MarkAllNotificationsAsReadAsync(int userId)
        {
            // 模拟标记所有通知为已读
            return Task.FromResult(new ApiResponse<bool>(200, "全部标记成功", 0, true));
        }

        /// <summary>
        /// 发送通知消息
        /// </summary>
        public Task<ApiResponse<bool>> SendNotificationAsync(int userId, NotificationMessageDto notification)
        {
            // 模拟发送通知消息
            return Task.FromResult(new ApiResponse<bool>(200, "通知发送成功", 0, true));
        }

        #endregion
    }
}
