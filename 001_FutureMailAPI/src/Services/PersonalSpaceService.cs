/*
 * Serves the personal-space data (timeline, statistics, subscription and profile) from values
 * built in memory on each call, with no database access. The methods are declared async but await
 * nothing, so each one completes synchronously. Caller input is used in only two places: the
 * timeline echoes the query's Page and PageSize, and the profile echoes userId.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Data;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FutureMailAPI.Services
{
    /// <summary>
    /// 个人空间服务实现
    /// </summary>
    public class PersonalSpaceService : IPersonalSpaceService
    {
        #region 时光轴模块

        /// <summary>
        /// 获取时光轴列表
        /// </summary>
        public async Task<ApiResponse<TimelineResponseDto>> GetTimelineAsync(int userId, TimelineQueryDto query)
        {
            // 模拟获取时光轴列表
            var timeline = new TimelineResponseDto
            {
                list = new List<TimelineItemDto>
                {
                    new TimelineItemDto
                    {
                        // Only this first item sets progress; the others keep the DTO's default.
                        // Each createdAt is relative to the local time now, so the timestamps move
                        // with every call.
                        id = 1,
                        title = "我的隐形大赢家",
                        content = "时间见证一切",
                        type = "capsule",
                        status = "progressing",
                        timeInfo = 60,
                        progress = 0.75,
                        timeLeft = "15天后解封",
                        isStranger = false,
                        isUnread = false,
                        createdAt = DateTime.Now.AddDays(-5)
                    },
                    new TimelineItemDto
                    {
                        id = 2,
                        title = "来自 2月后的i",
                        content = "你好呀！",
                        type = "mail",
                        status = "read",
                        timeInfo = 25,
                        timeLeft = "2025/3/15 发出",
                        isStranger = true,
                        isUnread = false,
                        createdAt = DateTime.Now.AddDays(-10)
                    },
                    new TimelineItemDto
                    {
                        id = 3,
                        title = "关于#贝医生#的新连续剧开播",
                        content = "新剧情即将上线，敬请期待",
                        type = "mail",
                        status = "unread",
                        timeInfo = 3,
                        timeLeft = "3天前",
                        isStranger = false,
                        isUnread = true,
                        createdAt = DateTime.Now.AddDays(-3)
                    }
                },
                total = 25,
                page = query.Page,
                pageSize = query.PageSize
            };

            // total is fixed, and the same three items come back for every page.
            return new ApiResponse<TimelineResponseDto>(200, "获取成功", 0, timeline);
        }

        #endregion

        #region 用户信息模块

        /// <summary>
        /// 获取统计信息
        /// </summary>
        public async Task<ApiResponse<StatisticsResponseDto>> GetStatisticsAsync(int userId)
        {
            // 模拟获取统计信息
            var statistics = new StatisticsResponseDto
            {
                capsuleCount = 156,
                daysOfChange = 892,
                emailsSent = 234,
                emailsReceived = 445
            };

            // The counts are constants and do not depend on userId.
            return new ApiResponse<StatisticsResponseDto>(200, "获取成功", 0, statistics);
        }

        /// <summary>
        /// 获取订阅信息
        /// </summary>
        public async Task<ApiResponse<SubscriptionResponseDto>> GetSubscriptionAsync(int userId)
        {
            // 模拟获取订阅信息
            var subscription = new SubscriptionResponseDto
            {
                plan = "微光VIP",
                expiryDate = new DateTime(2025, 11, 2),
                daysLeft = 227
            };

            // daysLeft is a fixed number; it is not derived from expiryDate and the current date.
            return new ApiResponse<SubscriptionResponseDto>(200, "获取成功", 0, subscription);
        }

        /// <summary>
        /// 获取用户名、头像等个人信息
        /// </summary>
        public async Task<ApiResponse<UserProfileResponseDto>> GetUserProfileAsync(int userId)
        {
            // 模拟获取用户详细信息
            var userProfile = new UserProfileResponseDto
            {
                userId = userId,
                username = "水手",
                avatar = "https://example.com/temp/avatar.jpg"
            };

            // userId is the only value taken from the caller. username and avatar are the same for
            // every user.
            return new ApiResponse<UserProfileResponseDto>(200, "获取成功", 0, userProfile);
        }

        #endregion
    }
}
