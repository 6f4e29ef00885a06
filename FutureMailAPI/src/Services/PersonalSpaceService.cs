/*
 * Builds the read-only "personal space" views of a user's mail: a day-by-day timeline, aggregate
 * statistics, a subscription summary and a profile. Each public method queries the EF Core
 * context, does its grouping and counting in memory, and wraps the result in an ApiResponse. Any
 * exception is logged and turned into an error response rather than thrown. The timeline and
 * statistics methods share private helpers for keyword-based mood labelling, the keyword cloud and
 * per-month counts. GetUserProfileAsync reuses GetSubscriptionAsync, so the user row is loaded
 * twice for one profile request.
 */
using FutureMailAPI.Data;
using FutureMailAPI.DTOs;
using FutureMailAPI.Models;
using Microsoft.EntityFrameworkCore;

namespace FutureMailAPI.Services
{
    public class PersonalSpaceService : IPersonalSpaceService
    {
        /// <summary>
        /// Shared by every method; all queries and lookups go through this context.
        /// </summary>
        private readonly FutureMailDbContext _context;
        private readonly ILogger<PersonalSpaceService> _logger;

        public PersonalSpaceService(
            FutureMailDbContext context,
            ILogger<PersonalSpaceService> logger)
        {
            _context = context;
            _logger = logger;
        }

        public async Task<ApiResponse<TimelineResponseDto>> GetTimelineAsync(int userId, TimelineQueryDto query)
        {
            try
            {
                var response = new TimelineResponseDto();
                // Keyed by a "yyyy-MM-dd" string so sent and received events on the same calendar
                // day land in one bucket.
                var timelineData = new Dictionary<string, TimelineDateDto>();

                // 构建查询条件
                if (query.Type == TimelineType.ALL || query.Type == TimelineType.SENT)
                {
                    // 获取发送的邮件
                    var sentQuery = _context.SentMails
                        .Where(m => m.SenderId == userId)
                        .Include(m => m.Recipient)
                        .AsQueryable();

                    // Both date bounds are inclusive and apply only to SentAt here; leaving either
                    // one null leaves that side open.
                    if (query.StartDate.HasValue)
                    {
                        sentQuery = sentQuery.Where(m => m.SentAt >= query.StartDate.Value);
                    }

                    if (query.EndDate.HasValue)
                    {
                        sentQuery = sentQuery.Where(m => m.SentAt <= query.EndDate.Value);
                    }

                    // Mails are loaded in SentAt order, but the final order is set later by
                    // sorting on the day key and the "HH:mm" string.
                    var sentMails = await sentQuery
                        .OrderBy(m => m.SentAt)
                        .ToListAsync();

                    foreach (var mail in sentMails)
                    {
                        var dateKey = mail.SentAt.ToString("yyyy-MM-dd");

                        // A day bucket is created only the first time an event falls on it, so
                        // days with no mail never appear.
                        if (!timelineData.ContainsKey(dateKey))
                        {
                            timelineData[dateKey] = new TimelineDateDto
                            {
                                Date = dateKey,
                                Events = new List<TimelineEventDto>()
                            };
                        }

                        // 获取收件人信息
                        var recipientName = mail.Recipient?.Username ?? "自己";
                        // When no recipient is loaded, the entry shows the "自己" label with UserId
                        // 0 and a null avatar.
                        var recipientAvatar = mail.Recipient?.Avatar;

                        timelineData[dateKey].Events.Add(new TimelineEventDto
                        {
                            Type = TimelineEventType.SENT,
                            MailId = mail.Id,
                            Title = mail.Title,
                            Time = mail.SentAt.ToString("HH:mm"),
                            WithUser = new UserInfoDto
                            {
                                UserId = mail.RecipientId ?? 0,
                                Username = recipientName,
                                Avatar = recipientAvatar
                            },
                            Emotion = AnalyzeMailEmotion(mail.Content)
                        });
                    }
                }

                // Runs after the sent branch, so with ALL a day's bucket can already hold sent
                // events that received ones are appended to.
                if (query.Type == TimelineType.ALL || query.Type == TimelineType.RECEIVED)
                {
                    // 获取接收的邮件
                    var receivedQuery = _context.ReceivedMails
                        .Where(r => r.RecipientId == userId)
                        .Include(r => r.SentMail)
                        .ThenInclude(m => m.Sender)
                        .AsQueryable();

                    if (query.StartDate.HasValue)
                    {
                        // Received mail is filtered and bucketed by ReceivedAt, not by the sent
                        // mail's own timestamp.
                        receivedQuery = receivedQuery.Where(r => r.ReceivedAt >= query.StartDate.Value);
                    }

                    if (query.EndDate.HasValue)
                    {
                        receivedQuery = receivedQuery.Where(r => r.ReceivedAt <= query.EndDate.Value);
                    }

                    var receivedMails = await receivedQuery
                        .OrderBy(r => r.ReceivedAt)
                        .ToListAsync();

                    foreach (var received in receivedMails)
                    {
                        var dateKey = received.ReceivedAt.ToString("yyyy-MM-dd");

                        if (!timelineData.ContainsKey(dateKey))
                        {
                            timelineData[dateKey] = new TimelineDateDto
                            {
                                Date = dateKey,
                                Events = new List<TimelineEventDto>()
                            };
                        }

                        // Reads SentMail.Sender without null checks and relies on the two includes
                        // above; if either is missing, the exception ends in the catch block and
                        // the whole timeline comes back as an error.
                        var senderName = received.SentMail.Sender.Username;
                        var senderAvatar = received.SentMail.Sender.Avatar;

                        // MailId is the sent mail's id, so a received event and the matching sent
                        // event point to the same mail.
                        timelineData[dateKey].Events.Add(new TimelineEventDto
                        {
                            Type = TimelineEventType.RECEIVED,
                            MailId = received.SentMailId,
                            Title = received.SentMail.Title,
                            Time = received.ReceivedAt.ToString("HH:mm"),
                            WithUser = new UserInfoDto
                            {
                                UserId = received.SentMail.SenderId,
                                Username = senderName,
                                Avatar = senderAvatar
                            },
                            Emotion = AnalyzeMailEmotion(received.SentMail.Content)
                        });
                    }
                }

                // 按时间排序并转换为列表
                foreach (var dayEvents in timelineData.Values)
                {
                    // Sorting the zero-padded 24-hour "HH:mm" strings as text gives chronological
                    // order within a day, and minute ties keep their insertion order.
                    dayEvents.Events = dayEvents.Events.OrderBy(e => e.Time).ToList();
                }

                // The "yyyy-MM-dd" keys sort as text in calendar order, so the days come out
                // oldest first.
                response.Timeline = timelineData
                    .OrderBy(kvp => kvp.Key)
                    .Select(kvp => kvp.Value)
                    .ToList();

                return ApiResponse<TimelineResponseDto>.SuccessResult(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "获取时间线时发生错误");
                return ApiResponse<TimelineResponseDto>.ErrorResult("获取时间线失败");
            }
        }

        public async Task<ApiResponse<StatisticsResponseDto>> GetStatisticsAsync(int userId)
        {
            try
            {
                var statistics = new StatisticsResponseDto();

                // 获取发送和接收的邮件
                var sentMails = await _context.SentMails
                    .Where(m => m.SenderId == userId)
                    .ToListAsync();

                // Sender and SentMail are included because the keyword cloud reads each received
                // mail's content through SentMail.
                var receivedMails = await _context.ReceivedMails
                    .Where(r => r.RecipientId == userId)
                    .Include(r => r.SentMail)
                    .ThenInclude(m => m.Sender)
                    .ToListAsync();

                statistics.TotalSent = sentMails.Count;
                statistics.TotalReceived = receivedMails.Count;

                // 计算时间旅行时长（从最早到最晚）
                if (sentMails.Any())
                {
                    // The span uses DeliveryTime, not SentAt. TimeSpan.Days keeps only whole days,
                    // so a span of 2 days 23 hours gives 2.
                    var earliest = sentMails.Min(m => m.DeliveryTime);
                    var latest = sentMails.Max(m => m.DeliveryTime);
                    statistics.TimeTravelDuration = (latest - earliest).Days;
                }

                // 最频繁的收件人
                var recipientCounts = sentMails
                    .Where(m => m.RecipientId.HasValue)
                    .GroupBy(m => m.RecipientId)
                    .Select(g => new { RecipientId = g.Key, Count = g.Count() })
                    .OrderByDescending(g => g.Count)
                    .FirstOrDefault();

                // Null only when no sent mail has a RecipientId. On a tie in counts, the recipient
                // whose group appeared first wins, because GroupBy keeps first-seen order and
                // OrderByDescending is stable.
                if (recipientCounts != null)
                {
                    var user = await _context.Users
                        .FirstOrDefaultAsync(u => u.Id == recipientCounts.RecipientId);
                    // A recipient id with no matching user row is reported as "未知用户".
                    statistics.MostFrequentRecipient = user?.Username ?? "未知用户";
                }

                // 最常发送的年份
                if (sentMails.Any())
                {
                    // Grouped by delivery year. Since this block runs only when there is sent
                    // mail, a group always exists and the current-year fallback is not reached.
                    var yearCounts = sentMails
                        .GroupBy(m => m.DeliveryTime.Year)
                        .Select(g => new { Year = g.Key, Count = g.Count() })
                        .OrderByDescending(g => g.Count)
                        .FirstOrDefault();

                    statistics.MostCommonYear = yearCounts?.Year ?? DateTime.Now.Year;
                }

                // 关键词云
                var allContents = sentMails.Select(m => m.Content).ToList();
                // Received contents come from the linked sent mail, so the cloud mixes what the
                // user wrote with what others wrote to them.
                allContents.AddRange(receivedMails.Select(r => r.SentMail.Content));

                statistics.KeywordCloud = GenerateKeywordCloud(allContents);

                // 月度统计
                statistics.MonthlyStats = GenerateMonthlyStats(sentMails, receivedMails);

                // With no sent mail, TimeTravelDuration, MostFrequentRecipient and MostCommonYear
                // keep whatever defaults the DTO gives them.
                return ApiResponse<StatisticsResponseDto>.SuccessResult(statistics);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "获取统计数据时发生错误");
                return ApiResponse<StatisticsResponseDto>.ErrorResult("获取统计数据失败");
            }
        }

        public async Task<ApiResponse<SubscriptionResponseDto>> GetSubscriptionAsync(int userId)
        {
            try
            {
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userId);
                if (user == null)
                {
                    return ApiResponse<SubscriptionResponseDto>.ErrorResult("用户不存在");
                }

                // Defaults to the free plan. RemainingMails is 10 minus the sends whose SentAt
                // falls in the current local month and year, with no lower limit, so 12 sends this
                // month gives -2.
                var subscription = new SubscriptionResponseDto
                {
                    Plan = SubscriptionPlan.FREE,
                    RemainingMails = 10 - await _context.SentMails
                        .CountAsync(m => m.SenderId == userId && m.SentAt.Month == DateTime.Now.Month && m.SentAt.Year == DateTime.Now.Year),
                    MaxAttachmentSize = 5 * 1024 * 1024, // 5MB
                    Features = new SubscriptionFeaturesDto
                    {
                        AdvancedTriggers = false,
                        CustomCapsules = false,
                        AIAssistant = true,
                        UnlimitedStorage = false,
                        PriorityDelivery = false
                    }
                };

                // 如果是VIP，更新计划
                if (user.CreatedAt.AddDays(30) < DateTime.UtcNow) // 假设30天后成为VIP
                {
                    subscription.Plan = SubscriptionPlan.PREMIUM;
                    // The premium figure is a flat 100 and does not subtract this month's sends.
                    subscription.RemainingMails = 100;
                    subscription.MaxAttachmentSize = 50 * 1024 * 1024; // 50MB
                    subscription.Features.AdvancedTriggers = true;
                    subscription.Features.CustomCapsules = true;
                    subscription.Features.UnlimitedStorage = true;
                    // Set relative to the moment of the call, so the reported expiry moves forward
                    // on every request.
                    subscription.ExpireDate = DateTime.UtcNow.AddMonths(1);
                }

                return ApiResponse<SubscriptionResponseDto>.SuccessResult(subscription);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "获取订阅信息时发生错误");
                return ApiResponse<SubscriptionResponseDto>.ErrorResult("获取订阅信息失败");
            }
        }

        public async Task<ApiResponse<UserProfileResponseDto>> GetUserProfileAsync(int userId)
        {
            try
            {
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userId);
                if (user == null)
                {
                    return ApiResponse<UserProfileResponseDto>.ErrorResult("用户不存在");
                }

                // Re-reads the user. If the subscription call fails, Data is expected to be null,
                // and the profile still succeeds with an empty subscription object.
                var subscriptionResult = await GetSubscriptionAsync(userId);

                var profile = new UserProfileResponseDto
                {
                    Id = user.Id,
                    Username = user.Username,
                    Email = user.Email,
                    Nickname = user.Nickname,
                    Avatar = user.Avatar,
                    CreatedAt = user.CreatedAt,
                    LastLoginAt = user.LastLoginAt,
                    Subscription = subscriptionResult.Data ?? new SubscriptionResponseDto()
                };

                return ApiResponse<UserProfileResponseDto>.SuccessResult(profile);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "获取用户资料时发生错误");
                return ApiResponse<UserProfileResponseDto>.ErrorResult("获取用户资料失败");
            }
        }

        /// <summary>
        /// Counts how many distinct keywords from each list appear in the text, not how often they
        /// occur. For example, text containing "开心" twice and "失败" once scores 1 to 1 and returns
        /// "中性". Null content would throw here and fail the caller's whole request.
        /// </summary>
        private string AnalyzeMailEmotion(string content)
        {
            // 简单的情感分析实现
            var positiveWords = new[] { "开心", "快乐", "爱", "美好", "成功", "希望", "感谢", "幸福" };
            var negativeWords = new[] { "悲伤", "难过", "失败", "痛苦", "失望", "愤怒", "焦虑", "恐惧" };

            // string.Contains(string) does an ordinal substring match, so a keyword embedded
            // inside a longer word still counts.
            var positiveCount = positiveWords.Count(keyword => content.Contains(keyword));
            var negativeCount = negativeWords.Count(keyword => content.Contains(keyword));

            if (positiveCount > negativeCount)
                return "积极";
            else if (negativeCount > positiveCount)
                return "消极";
            else
                return "中性";
        }

        /// <summary>
        /// Counts word frequencies across all given contents and keeps the 20 most frequent, with
        /// ties in first-seen order.
        /// </summary>
        private List<KeywordCloudDto> GenerateKeywordCloud(List<string> contents)
        {
            // 简单的关键词提取实现
            var allWords = new List<string>();
            foreach (var content in contents)
            {
                // 简单的分词（实际应该使用专业的NLP库）
                var words = content.Split(new[] { ' ', ',', '.', '!', '?', ';', ':', '，', '。', '！', '？', '；', '：' },
                    StringSplitOptions.RemoveEmptyEntries);
                // Only tokens of four or more characters are kept.
                allWords.AddRange(words.Where(word => word.Length > 3)); // 只取长度大于3的词
            }

            var wordFrequency = allWords
                .GroupBy(word => word)
                .Select(g => new { Word = g.Key, Count = g.Count() })
                .OrderByDescending(g => g.Count)
                .Take(20)
                .ToList();

            // The fallback of 1 applies only when the list is empty, and then there is nothing to
            // scale.
            var maxCount = wordFrequency.FirstOrDefault()?.Count ?? 1;

            // Size is scaled against the top count and floored, giving values from 1 to 11. With a
            // top count of 8, a word seen 3 times gets (int)(3.75)+1 = 4, and the top word gets
            // 11.
            return wordFrequency.Select(w => new KeywordCloudDto
            {
                Word = w.Word,
                Count = w.Count,
                Size = (int)((double)w.Count / maxCount * 10) + 1
            }).ToList();
        }

        /// <summary>
        /// Sent mail is bucketed by SentAt and received mail by ReceivedAt, using "yyyy-MM" keys. A
        /// month with activity in only one direction shows 0 for the other.
        /// </summary>
        private List<MonthlyStatsDto> GenerateMonthlyStats(List<SentMail> sentMails, List<ReceivedMail> receivedMails)
        {
            var monthlyStats = new Dictionary<string, MonthlyStatsDto>();

            // 处理发送邮件
            foreach (var mail in sentMails)
            {
                var monthKey = mail.SentAt.ToString("yyyy-MM");
                if (!monthlyStats.ContainsKey(monthKey))
                {
                    monthlyStats[monthKey] = new MonthlyStatsDto
                    {
                        Month = monthKey,
                        Sent = 0,
                        Received = 0
                    };
                }
                // The bucket is guaranteed to exist here because the check above creates it on
                // first use.
                monthlyStats[monthKey].Sent++;
            }

            // 处理接收邮件
            foreach (var received in receivedMails)
            {
                var monthKey = received.ReceivedAt.ToString("yyyy-MM");
                if (!monthlyStats.ContainsKey(monthKey))
                {
                    monthlyStats[monthKey] = new MonthlyStatsDto
                    {
                        Month = monthKey,
                        Sent = 0,
                        Received = 0
                    };
                }
                monthlyStats[monthKey].Received++;
            }

            // 按时间排序并取最近12个月
            return monthlyStats
                .OrderBy(kvp => kvp.Key)
                .TakeLast(12)
                .Select(kvp => kvp.Value)
                .ToList();
        }
    }
}
