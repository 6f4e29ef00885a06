/*
 * Manages 3D time capsules, each tied to one sent mail, on top of the Entity Framework context.
 * Owners can create, list, read, update, restyle and delete their capsules, and any user can list
 * or claim capsules whose mail is public. Create, update, restyle and claim each save their
 * change, then reload the capsule with its user and mail through GetTimeCapsuleWithDetailsAsync.
 * Every DTO is then built by MapToTimeCapsuleResponseDto, which reads the linked SentMail, so that
 * navigation must be loaded first. A status of 3 or above (opened) blocks update, restyle, delete
 * and claim.
 */
using Microsoft.EntityFrameworkCore;
using FutureMailAPI.Data;
using FutureMailAPI.Models;
using FutureMailAPI.DTOs;

namespace FutureMailAPI.Services
{
    /// <summary>
    /// 时间胶囊服务实现
    /// </summary>
    public class TimeCapsuleService : ITimeCapsuleService
    {
        /// <summary>
        /// Single context shared by every method; each SaveChangesAsync call commits whatever the
        /// context is tracking at that moment.
        /// </summary>
        private readonly FutureMailDbContext _context;

        public TimeCapsuleService(FutureMailDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Fails without writing when the mail is not sent by userId or already has a capsule, so
        /// each mail gets at most one capsule. Otherwise it stores the DTO values with status 1
        /// (floating).
        /// </summary>
        public async Task<ApiResponse<TimeCapsuleResponseDto>> CreateTimeCapsuleAsync(int userId, TimeCapsuleCreateDto createDto)
        {
            // 检查邮件是否属于当前用户
            var mail = await _context.SentMails
                .FirstOrDefaultAsync(m => m.Id == createDto.SentMailId && m.SenderId == userId);

            // The sender filter in the query makes another user's mail look the same as a missing
            // one.
            if (mail == null)
            {
                return ApiResponse<TimeCapsuleResponseDto>.ErrorResult("邮件不存在或无权限");
            }

            // 检查该邮件是否已经创建了时间胶囊
            var existingCapsule = await _context.TimeCapsules
                .FirstOrDefaultAsync(tc => tc.SentMailId == createDto.SentMailId);

            if (existingCapsule != null)
            {
                return ApiResponse<TimeCapsuleResponseDto>.ErrorResult("该邮件已创建时间胶囊");
            }

            var timeCapsule = new TimeCapsule
            {
                UserId = userId,
                SentMailId = createDto.SentMailId,
                PositionX = createDto.PositionX,
                PositionY = createDto.PositionY,
                PositionZ = createDto.PositionZ,
                Size = createDto.Size,
                Color = createDto.Color,
                Opacity = createDto.Opacity,
                Rotation = createDto.Rotation,
                Status = 1, // 创建时状态为漂浮中
                Type = createDto.Type
            };

            _context.TimeCapsules.Add(timeCapsule);
            // Saving assigns the generated Id that the reload below looks up.
            await _context.SaveChangesAsync();

            // Reloads with User and SentMail included, because the mapper reads the mail's title
            // and delivery time.
            var response = await GetTimeCapsuleWithDetailsAsync(timeCapsule.Id);

            return ApiResponse<TimeCapsuleResponseDto>.SuccessResult(response, "时间胶囊创建成功");
        }

        /// <summary>
        /// Lists only the caller's capsules, with optional filters on status, type and expiry,
        /// newest first, one page at a time.
        /// </summary>
        public async Task<ApiResponse<PagedResponse<TimeCapsuleResponseDto>>> GetTimeCapsulesAsync(int userId, TimeCapsuleListQueryDto queryDto)
        {
            var query = _context.TimeCapsules
                .Where(tc => tc.UserId == userId)
                .Include(tc => tc.SentMail)
                .Include(tc => tc.User)
                .AsQueryable();

            // 按状态筛选
            if (queryDto.Status.HasValue)
            {
                query = query.Where(tc => tc.Status == queryDto.Status.Value);
            }

            // 按类型筛选
            if (queryDto.Type.HasValue)
            {
                query = query.Where(tc => tc.Type == queryDto.Type.Value);
            }

            // 是否包含已过期
            if (queryDto.IncludeExpired == false)
            {
                // A capsule counts as expired once its mail's delivery time has passed in UTC;
                // this filter runs only when IncludeExpired equals false.
                query = query.Where(tc => tc.SentMail.DeliveryTime > DateTime.UtcNow);
            }

            // 按创建时间倒序
            query = query.OrderByDescending(tc => tc.CreatedAt);

            // 分页
            var totalCount = await query.CountAsync();
            // Count runs before Skip/Take, so totalCount covers every filtered row. PageIndex is
            // 1-based: page 3 with size 10 skips 20 rows and takes 10.
            var timeCapsules = await query
                .Skip((queryDto.PageIndex - 1) * queryDto.PageSize)
                .Take(queryDto.PageSize)
                .ToListAsync();

            var result = timeCapsules.Select(MapToTimeCapsuleResponseDto).ToList();

            var pagedResponse = new PagedResponse<TimeCapsuleResponseDto>(
                result,
                queryDto.PageIndex,
                queryDto.PageSize,
                totalCount
            );

            return ApiResponse<PagedResponse<TimeCapsuleResponseDto>>.SuccessResult(pagedResponse, "操作成功");
        }

        /// <summary>
        /// Filtering on both Id and UserId gives the same not-found reply for another user's
        /// capsule as for a missing one.
        /// </summary>
        public async Task<ApiResponse<TimeCapsuleResponseDto>> GetTimeCapsuleByIdAsync(int userId, int capsuleId)
        {
            var timeCapsule = await _context.TimeCapsules
                .Include(tc => tc.User)
                .Include(tc => tc.SentMail)
                .FirstOrDefaultAsync(tc => tc.Id == capsuleId && tc.UserId == userId);

            if (timeCapsule == null)
            {
                return ApiResponse<TimeCapsuleResponseDto>.ErrorResult("时间胶囊不存在");
            }

            var response = MapToTimeCapsuleResponseDto(timeCapsule);

            return ApiResponse<TimeCapsuleResponseDto>.SuccessResult(response, "操作成功");
        }

        /// <summary>
        /// Partial update: only fields given in the DTO (non-null) overwrite stored values. Type
        /// and Status cannot be changed here.
        /// </summary>
        public async Task<ApiResponse<TimeCapsuleResponseDto>> UpdateTimeCapsuleAsync(int userId, int capsuleId, TimeCapsuleUpdateDto updateDto)
        {
            var timeCapsule = await _context.TimeCapsules
                .FirstOrDefaultAsync(tc => tc.Id == capsuleId && tc.UserId == userId);

            if (timeCapsule == null)
            {
                return ApiResponse<TimeCapsuleResponseDto>.ErrorResult("时间胶囊不存在");
            }

            // 已开启的时间胶囊不能修改
            if (timeCapsule.Status >= 3) // 已开启
            {
                return ApiResponse<TimeCapsuleResponseDto>.ErrorResult("已开启的时间胶囊不能修改");
            }

            if (updateDto.PositionX.HasValue) timeCapsule.PositionX = updateDto.PositionX.Value;
            if (updateDto.PositionY.HasValue) timeCapsule.PositionY = updateDto.PositionY.Value;
            if (updateDto.PositionZ.HasValue) timeCapsule.PositionZ = updateDto.PositionZ.Value;
            if (updateDto.Size.HasValue) timeCapsule.Size = updateDto.Size.Value;
            if (updateDto.Color != null) timeCapsule.Color = updateDto.Color;
            if (updateDto.Opacity.HasValue) timeCapsule.Opacity = updateDto.Opacity.Value;
            if (updateDto.Rotation.HasValue) timeCapsule.Rotation = updateDto.Rotation.Value;

            await _context.SaveChangesAsync();

            var response = await GetTimeCapsuleWithDetailsAsync(timeCapsule.Id);

            return ApiResponse<TimeCapsuleResponseDto>.SuccessResult(response, "时间胶囊更新成功");
        }

        /// <summary>
        /// Removes only the capsule row after the same owner and not-opened checks as update. The
        /// mail it points to is left untouched.
        /// </summary>
        public async Task<ApiResponse<bool>> DeleteTimeCapsuleAsync(int userId, int capsuleId)
        {
            var timeCapsule = await _context.TimeCapsules
                .FirstOrDefaultAsync(tc => tc.Id == capsuleId && tc.UserId == userId);

            if (timeCapsule == null)
            {
                return ApiResponse<bool>.ErrorResult("时间胶囊不存在");
            }

            // 已开启的时间胶囊不能删除
            if (timeCapsule.Status >= 3) // 已开启
            {
                return ApiResponse<bool>.ErrorResult("已开启的时间胶囊不能删除");
            }

            _context.TimeCapsules.Remove(timeCapsule);
            await _context.SaveChangesAsync();

            return ApiResponse<bool>.SuccessResult(true, "时间胶囊删除成功");
        }

        /// <summary>
        /// Same filtering, ordering and paging steps as GetTimeCapsulesAsync, but without an owner
        /// filter.
        /// </summary>
        public async Task<ApiResponse<PagedResponse<TimeCapsuleResponseDto>>> GetPublicTimeCapsulesAsync(TimeCapsuleListQueryDto queryDto)
        {
            // Public capsules are those whose mail has RecipientType PUBLIC. Any user may list them,
            // not only the owner.
            var query = _context.TimeCapsules
                .Where(tc => tc.SentMail.RecipientType == (int)RecipientTypeEnum.PUBLIC)
                .Include(tc => tc.User)
                .Include(tc => tc.SentMail)
                .AsQueryable();

            // 按状态筛选
            if (queryDto.Status.HasValue)
            {
                query = query.Where(tc => tc.Status == queryDto.Status.Value);
            }

            // 按类型筛选
            if (queryDto.Type.HasValue)
            {
                query = query.Where(tc => tc.Type == queryDto.Type.Value);
            }

            // 是否包含已过期
            if (queryDto.IncludeExpired == false)
            {
                query = query.Where(tc => tc.SentMail.DeliveryTime > DateTime.UtcNow);
            }

            // 按创建时间倒序
            query = query.OrderByDescending(tc => tc.CreatedAt);

            // 分页
            var totalCount = await query.CountAsync();
            var timeCapsules = await query
                .Skip((queryDto.PageIndex - 1) * queryDto.PageSize)
                .Take(queryDto.PageSize)
                .ToListAsync();

            var result = timeCapsules.Select(MapToTimeCapsuleResponseDto).ToList();

            var pagedResponse = new PagedResponse<TimeCapsuleResponseDto>(
                result,
                queryDto.PageIndex,
                queryDto.PageSize,
                totalCount
            );

            return ApiResponse<PagedResponse<TimeCapsuleResponseDto>>.SuccessResult(pagedResponse, "操作成功");
        }

        /// <summary>
        /// Lets any user, including the owner, record a public capsule's mail as received.
        /// </summary>
        public async Task<ApiResponse<TimeCapsuleResponseDto>> ClaimPublicCapsuleAsync(int userId, int capsuleId)
        {
            var timeCapsule = await _context.TimeCapsules
                .Include(tc => tc.SentMail)
                .FirstOrDefaultAsync(tc => tc.Id == capsuleId && tc.SentMail.RecipientType == (int)RecipientTypeEnum.PUBLIC);

            if (timeCapsule == null)
            {
                return ApiResponse<TimeCapsuleResponseDto>.ErrorResult("时间胶囊不存在或不是公开胶囊");
            }

            if (timeCapsule.Status >= 3)
            {
                return ApiResponse<TimeCapsuleResponseDto>.ErrorResult("时间胶囊已开启");
            }

            // One ReceivedMail per mail and recipient: a second claim by the same user is refused
            // before anything is added.
            var existingReceived = await _context.ReceivedMails
                .FirstOrDefaultAsync(rm => rm.SentMailId == timeCapsule.SentMailId && rm.RecipientId == userId);

            if (existingReceived != null)
            {
                return ApiResponse<TimeCapsuleResponseDto>.ErrorResult("您已认领此时间胶囊");
            }

            // Only a ReceivedMail row is written. The capsule's own status and fields stay as they
            // were.
            var receivedMail = new ReceivedMail
            {
                SentMailId = timeCapsule.SentMailId,
                RecipientId = userId,
                ReceivedAt = DateTime.UtcNow
            };

            _context.ReceivedMails.Add(receivedMail);
            await _context.SaveChangesAsync();

            // The reply describes the capsule as a whole, not the new ReceivedMail.
            var response = await GetTimeCapsuleWithDetailsAsync(timeCapsule.Id);

            return ApiResponse<TimeCapsuleResponseDto>.SuccessResult(response, "时间胶囊认领成功");
        }

        /// <summary>
        /// Builds the scene data for all of the user's capsules at once, without paging or filters,
        /// plus the user's preferred scene and background.
        /// </summary>
        public async Task<ApiResponse<TimeCapsuleViewResponseDto>> GetTimeCapsuleViewAsync(int userId)
        {
            var capsules = await _context.TimeCapsules
                .Where(tc => tc.UserId == userId)
                .Include(tc => tc.SentMail)
                .ToListAsync();

            var capsuleDtos = capsules.Select(capsule =>
            {
                // Progress is the share of the send-to-delivery span that has elapsed. Sent 100
                // days ago with a 200-day span gives 0.5, and after 250 days it is capped at 1.0.
                var totalDistanceDays = (capsule.SentMail.DeliveryTime - capsule.SentMail.SentAt).TotalDays;
                var elapsedDays = (DateTime.UtcNow - capsule.SentMail.SentAt).TotalDays;
                // A zero or negative span, meaning delivery at or before sending, yields 0 instead
                // of dividing by it.
                var progress = totalDistanceDays > 0 ? Math.Min(1.0, elapsedDays / totalDistanceDays) : 0;

                return new TimeCapsuleViewDto
                {
                    CapsuleId = capsule.Id,
                    MailId = capsule.SentMailId,
                    Title = capsule.SentMail.Title,
                    SendTime = capsule.SentMail.SentAt,
                    DeliveryTime = capsule.SentMail.DeliveryTime,
                    Progress = progress,
                    Position = new TimeCapsulePosition
                    {
                        X = capsule.PositionX,
                        Y = capsule.PositionY,
                        Z = capsule.PositionZ
                    },
                    Style = capsule.Color ?? "#FFFFFF",
                    GlowIntensity = capsule.Status == 1 ? 0.8 : 0.3
                };
            }).ToList();

            // FindAsync returns null for an unknown user, so both settings fall back to "SPACE"
            // and "default". They also fall back when the user has no preference stored.
            var user = await _context.Users.FindAsync(userId);
            var scene = user?.PreferredScene ?? "SPACE";
            var background = user?.PreferredBackground ?? "default";

            var response = new TimeCapsuleViewResponseDto
            {
                Capsules = capsuleDtos,
                Scene = scene,
                Background = background
            };

            return ApiResponse<TimeCapsuleViewResponseDto>.SuccessResult(response, "操作成功");
        }

        /// <summary>
        /// Unlike the partial update, Style always replaces Color, even when it is null.
        /// </summary>
        public async Task<ApiResponse<TimeCapsuleResponseDto>> UpdateTimeCapsuleStyleAsync(int userId, int capsuleId, TimeCapsuleStyleUpdateDto updateDto)
        {
            var timeCapsule = await _context.TimeCapsules
                .FirstOrDefaultAsync(tc => tc.Id == capsuleId && tc.UserId == userId);

            if (timeCapsule == null)
            {
                return ApiResponse<TimeCapsuleResponseDto>.ErrorResult("时间胶囊不存在");
            }

            if (timeCapsule.Status >= 3)
            {
                return ApiResponse<TimeCapsuleResponseDto>.ErrorResult("已开启的时间胶囊不能修改");
            }

            timeCapsule.Color = updateDto.Style;
            if (updateDto.GlowIntensity.HasValue)
            {
                // Glow is stored as opacity: glow 0.8 gives 1 − 0.4 = 0.6 and glow 0 gives 1.0, so
                // a stronger glow means a lower opacity.
                timeCapsule.Opacity = 1.0 - (updateDto.GlowIntensity.Value * 0.5);
            }

            await _context.SaveChangesAsync();

            var response = await GetTimeCapsuleWithDetailsAsync(timeCapsule.Id);

            return ApiResponse<TimeCapsuleResponseDto>.SuccessResult(response, "时间胶囊样式更新成功");
        }

        /// <summary>
        /// 获取时间胶囊详情（包含关联数据）
        /// </summary>
        /// <param name="capsuleId">时间胶囊ID</param>
        /// <returns>时间胶囊详情</returns>
        private async Task<TimeCapsuleResponseDto> GetTimeCapsuleWithDetailsAsync(int capsuleId)
        {
            var timeCapsule = await _context.TimeCapsules
                .Include(tc => tc.User)
                .Include(tc => tc.SentMail)
                .FirstOrDefaultAsync(tc => tc.Id == capsuleId);

            return MapToTimeCapsuleResponseDto(timeCapsule);
        }

        /// <summary>
        /// 将TimeCapsule模型映射为TimeCapsuleResponseDto
        /// </summary>
        /// <param name="timeCapsule">时间胶囊模型</param>
        /// <returns>响应DTO</returns>
        private static TimeCapsuleResponseDto MapToTimeCapsuleResponseDto(TimeCapsule timeCapsule)
        {
            // The cast truncates toward zero: 45.9 days left becomes 45. Once delivery has passed,
            // the value is negative.
            var daysUntilDelivery = (int)(timeCapsule.SentMail.DeliveryTime - DateTime.UtcNow).TotalDays;
            // 45 days gives 45/30 = 1.5 units, while 10 days or a past date is raised to the
            // minimum of 1.
            var distanceFromNow = CalculateDistanceFromNow(daysUntilDelivery);

            return new TimeCapsuleResponseDto
            {
                Id = timeCapsule.Id,
                UserId = timeCapsule.UserId,
                SentMailId = timeCapsule.SentMailId,
                MailTitle = timeCapsule.SentMail.Title,
                PositionX = timeCapsule.PositionX,
                PositionY = timeCapsule.PositionY,
                PositionZ = timeCapsule.PositionZ,
                Size = timeCapsule.Size,
                Color = timeCapsule.Color,
                Opacity = timeCapsule.Opacity,
                Rotation = timeCapsule.Rotation,
                Status = timeCapsule.Status,
                StatusText = GetStatusText(timeCapsule.Status),
                Type = timeCapsule.Type,
                TypeText = GetTypeText(timeCapsule.Type),
                CreatedAt = timeCapsule.CreatedAt,
                DeliveryTime = timeCapsule.SentMail.DeliveryTime,
                DaysUntilDelivery = daysUntilDelivery,
                DistanceFromNow = distanceFromNow
            };
        }

        /// <summary>
        /// 获取状态文本
        /// </summary>
        /// <param name="status">状态码</param>
        /// <returns>状态文本</returns>
        private static string GetStatusText(int status)
        {
            // Codes 0 to 3 have texts. Any other value maps to the unknown text rather than
            // throwing.
            return status switch
            {
                0 => "未激活",
                1 => "漂浮中",
                2 => "即将到达",
                3 => "已开启",
                _ => "未知"
            };
        }

        /// <summary>
        /// 获取类型文本
        /// </summary>
        /// <param name="type">类型码</param>
        /// <returns>类型文本</returns>
        private static string GetTypeText(int type)
        {
            // Types 0 to 2 have texts, and anything else maps to the unknown text.
            return type switch
            {
                0 => "普通",
                1 => "特殊",
                2 => "限时",
                _ => "未知"
            };
        }

        /// <summary>
        /// 计算距离现在的距离单位
        /// </summary>
        /// <param name="daysUntilDelivery">距离投递日期的天数</param>
        /// <returns>距离单位（最小为1）</returns>
        private static double CalculateDistanceFromNow(int daysUntilDelivery)
        {
            // Dividing by 30.0 keeps the fraction, so 15 days would give 0.5 before Math.Max
            // raises it to 1.
            return Math.Max(1, daysUntilDelivery / 30.0); // 30天为1个距离单位
        }
    }
}
