/*
 * Stores and serves future-delivered mail for one user at a time: sent mail, received mail and the
 * time capsules linked to sent mail, all through one injected EF Core context. Every public method
 * either stamps the caller's id on the rows it creates or filters its lookups by the caller as
 * sender or recipient. Methods that create or reschedule mail save the mail row first, so its
 * generated Id exists before the linked capsule is written in a second save. Query methods build
 * one filtered IQueryable, count it, page it, and then map entities to DTOs with the static
 * helpers at the bottom. Validation failures come back as ApiResponse error results rather than
 * exceptions.
 */
using FutureMailAPI.Data;
using FutureMailAPI.DTOs;
using FutureMailAPI.Models;
using Microsoft.EntityFrameworkCore;

namespace FutureMailAPI.Services
{
    /// <summary>
    /// A lookup that finds no row owned by the caller gives the same 邮件不存在 error whether the row is
    /// absent or belongs to another user.
    /// </summary>
    public class MailService : IMailService
    {
        /// <summary>
        /// Entities loaded through this context stay tracked, so property assignments on them are
        /// written by the next SaveChangesAsync on the same instance.
        /// </summary>
        private readonly FutureMailDbContext _context;

        public MailService(FutureMailDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// 创建邮件（草稿或设置投递时间）
        /// 投递时间验证 - 确保投递时间是未来时间
        /// </summary>
        public async Task<ApiResponse<SentMailResponseDto>> CreateMailAsync(int userId, SentMailCreateDto createDto)
        {
            // 验证投递时间必须是未来时间
            if (createDto.DeliveryTime <= DateTime.UtcNow)
            {
                return ApiResponse<SentMailResponseDto>.ErrorResult("投递时间必须是未来时间");
            }

            // 验证收件人
            int? recipientId = null;
            // Only a SPECIFIC recipient with a non-empty email is resolved; for other recipient
            // types, or SPECIFIC with no email, RecipientId stays null and no error is raised.
            if (createDto.RecipientType == (int)RecipientTypeEnum.SPECIFIC && !string.IsNullOrEmpty(createDto.RecipientEmail))
            {
                // The first user whose Email equals the given address is used; no match aborts
                // before anything is written.
                var recipient = await _context.Users.FirstOrDefaultAsync(u => u.Email == createDto.RecipientEmail);
                if (recipient == null)
                {
                    return ApiResponse<SentMailResponseDto>.ErrorResult("收件人不存在");
                }
                recipientId = recipient.Id;
            }

            // 创建邮件
            var sentMail = new SentMail
            {
                Title = createDto.Title,
                Content = createDto.Content,
                SenderId = userId,
                RecipientType = createDto.RecipientType,
                RecipientId = recipientId,
                DeliveryTime = createDto.DeliveryTime,
                SentAt = DateTime.UtcNow,
                Status = createDto.DeliveryTime > DateTime.UtcNow ? (int)MailStatusEnum.PENDING : (int)MailStatusEnum.DRAFT,
                TriggerType = createDto.TriggerType,
                TriggerDetails = createDto.TriggerDetails,
                Attachments = createDto.Attachments,
                IsEncrypted = createDto.IsEncrypted,
                EncryptionKey = createDto.EncryptionKey,
                Theme = createDto.Theme
            };

            // Status was set in the initializer by comparing DeliveryTime with the clock again,
            // and a PENDING result is what makes the capsule below get created. Saving the mail on
            // its own first makes the database assign sentMail.Id, which the capsule needs for
            // SentMailId.
            _context.SentMails.Add(sentMail);
            await _context.SaveChangesAsync();

            // 如果设置了投递时间，创建时间胶囊
            if (sentMail.Status == (int)MailStatusEnum.PENDING)
            {
                // The capsule sits at the origin with display status 1 and time trigger type 0; if
                // this second save fails, the mail row is already committed without its capsule.
                var timeCapsule = new TimeCapsule
                {
                    UserId = userId,
                    SentMailId = sentMail.Id,
                    PositionX = 0,
                    PositionY = 0,
                    PositionZ = 0,
                    Status = 1, // 显示状态
                    Type = 0    // 时间触发类型
                };
                _context.TimeCapsules.Add(timeCapsule);
                await _context.SaveChangesAsync();
            }

            // The mail is read back with Sender and Recipient included so the response can carry
            // both usernames.
            var result = await GetSentMailWithDetailsAsync(sentMail.Id);
            return ApiResponse<SentMailResponseDto>.SuccessResult(result, "邮件创建成功");
        }

        /// <summary>
        /// 获取发送邮件列表
        /// 邮件查询权限验证 - 确保只能查询当前用户发送的邮件
        /// </summary>
        public async Task<ApiResponse<PagedResponse<SentMailResponseDto>>> GetSentMailsAsync(int userId, MailListQueryDto queryDto)
        {
            // Restricting to SenderId first means both the count and the page cover only the
            // caller's sent mail. Each optional filter below narrows the same IQueryable, so the
            // filters combine with AND and run as one database query.
            var query = _context.SentMails
                .Where(m => m.SenderId == userId)
                .Include(m => m.Sender)
                .Include(m => m.Recipient)
                .AsQueryable();

            // 应用筛选条件
            if (queryDto.Status != null)
            {
                query = query.Where(m => m.Status == queryDto.Status.Value);
            }

            if (queryDto.RecipientType != null)
            {
                query = query.Where(m => m.RecipientType == queryDto.RecipientType.Value);
            }

            if (!string.IsNullOrEmpty(queryDto.Keyword))
            {
                // The keyword matches a substring of either Title or Content; a null or empty
                // keyword skips this filter.
                query = query.Where(m => m.Title.Contains(queryDto.Keyword) || m.Content.Contains(queryDto.Keyword));
            }

            if (queryDto.StartDate != null)
            {
                // StartDate and EndDate bound SentAt inclusively, and either may be given alone.
                query = query.Where(m => m.SentAt >= queryDto.StartDate.Value);
            }

            if (queryDto.EndDate != null)
            {
                query = query.Where(m => m.SentAt <= queryDto.EndDate.Value);
            }

            // 排序
            query = query.OrderByDescending(m => m.SentAt);

            // 分页
            var total = await query.CountAsync();
            // Pages are 1-based: PageIndex 3 with PageSize 10 skips 20 rows and takes rows 21 to
            // 30 in newest-first order. The total above was counted on the filtered query before
            // paging, so it covers all matches rather than just this page.
            var mails = await query
                .Skip((queryDto.PageIndex - 1) * queryDto.PageSize)
                .Take(queryDto.PageSize)
                .ToListAsync();

            // Mapping runs in memory after ToListAsync, because MapToSentMailResponseDto calls
            // static helpers and reads the clock.
            var result = mails.Select(MapToSentMailResponseDto).ToList();
            var pagedResponse = new PagedResponse<SentMailResponseDto>(result, queryDto.PageIndex, queryDto.PageSize, total);

            return ApiResponse<PagedResponse<SentMailResponseDto>>.SuccessResult(pagedResponse);
        }

        /// <summary>
        /// 获取发送邮件详情
        /// </summary>
        public async Task<ApiResponse<SentMailResponseDto>> GetSentMailByIdAsync(int userId, int mailId)
        {
            // Sender and Recipient are included so the mapper can fill both usernames; if they are
            // not loaded, the mapper falls back to empty strings.
            var mail = await _context.SentMails
                .Include(m => m.Sender)
                .Include(m => m.Recipient)
                .FirstOrDefaultAsync(m => m.Id == mailId && m.SenderId == userId);

            if (mail == null)
            {
                return ApiResponse<SentMailResponseDto>.ErrorResult("邮件不存在");
            }

            var result = MapToSentMailResponseDto(mail);
            return ApiResponse<SentMailResponseDto>.SuccessResult(result);
        }

        /// <summary>
        /// 修改发送邮件
        /// 草稿邮件编辑权限 - 确保只能编辑草稿或待投递状态的邮件
        /// </summary>
        public async Task<ApiResponse<SentMailResponseDto>> UpdateMailAsync(int userId, int mailId, SentMailUpdateDto updateDto)
        {
            // Loaded without Includes, because the response is built afterwards through
            // GetSentMailWithDetailsAsync.
            var mail = await _context.SentMails.FirstOrDefaultAsync(m => m.Id == mailId && m.SenderId == userId);
            if (mail == null)
            {
                return ApiResponse<SentMailResponseDto>.ErrorResult("邮件不存在");
            }

            // 只允许编辑草稿(0)或待投递(1)状态的邮件
            if (mail.Status >= (int)MailStatusEnum.DELIVERING)
            {
                // The check is a numeric comparison, so every status code at or above DELIVERING
                // is refused, not only the delivering one.
                return ApiResponse<SentMailResponseDto>.ErrorResult("已投递的邮件不能修改");
            }

            // 更新邮件信息
            if (updateDto.Title != null) mail.Title = updateDto.Title;
            // Each field is replaced only when non-null, so an empty string does overwrite the
            // stored value. RecipientType, the recipient, TriggerType and IsEncrypted cannot be
            // changed by this method.
            if (updateDto.Content != null) mail.Content = updateDto.Content;
            if (updateDto.DeliveryTime != null)
            {
                // Title and Content may already have been assigned on the tracked entity at this
                // point. Returning here skips SaveChangesAsync, so this call writes nothing.
                // Changing DeliveryTime leaves Status and any capsule as they are.
                if (updateDto.DeliveryTime <= DateTime.UtcNow)
                {
                    return ApiResponse<SentMailResponseDto>.ErrorResult("投递时间必须是未来时间");
                }
                mail.DeliveryTime = updateDto.DeliveryTime.Value;
            }
            if (updateDto.TriggerDetails != null) mail.TriggerDetails = updateDto.TriggerDetails;
            if (updateDto.Attachments != null) mail.Attachments = updateDto.Attachments;
            if (updateDto.Theme != null) mail.Theme = updateDto.Theme;

            await _context.SaveChangesAsync();

            // Re-queried so the response reflects the saved values along with the Sender and
            // Recipient usernames.
            var result = await GetSentMailWithDetailsAsync(mail.Id);
            return ApiResponse<SentMailResponseDto>.SuccessResult(result, "邮件更新成功");
        }

        /// <summary>
        /// 删除发送邮件
        /// 草稿邮件删除权限 - 确保只能删除本人发送的草稿邮件
        /// </summary>
        public async Task<ApiResponse<bool>> DeleteMailAsync(int userId, int mailId)
        {
            var mail = await _context.SentMails.FirstOrDefaultAsync(m => m.Id == mailId && m.SenderId == userId);
            if (mail == null)
            {
                return ApiResponse<bool>.ErrorResult("邮件不存在");
            }

            // 只允许删除未投递的邮件
            if (mail.Status >= (int)MailStatusEnum.DELIVERING)
            {
                return ApiResponse<bool>.ErrorResult("已投递的邮件不能删除");
            }

            // 删除相关的时间胶囊
            var capsule = await _context.TimeCapsules.FirstOrDefaultAsync(tc => tc.SentMailId == mailId);
            // At most one capsule is looked up for the mail. It is marked for removal in the same
            // unit of work as the mail, so the single SaveChangesAsync below deletes both or
            // neither.
            if (capsule != null)
            {
                _context.TimeCapsules.Remove(capsule);
            }

            _context.SentMails.Remove(mail);
            await _context.SaveChangesAsync();

            return ApiResponse<bool>.SuccessResult(true, "邮件删除成功");
        }

        /// <summary>
        /// 获取接收邮件列表
        /// </summary>
        public async Task<ApiResponse<PagedResponse<ReceivedMailResponseDto>>> GetReceivedMailsAsync(int userId, MailListQueryDto queryDto)
        {
            // Received rows are filtered by RecipientId and loaded with their SentMail and its
            // Sender, because title, content, sender name and theme all come from the sent mail.
            var query = _context.ReceivedMails
                .Where(r => r.RecipientId == userId)
                .Include(r => r.SentMail)
                .ThenInclude(m => m.Sender)
                .AsQueryable();

            // 应用筛选条件
            if (queryDto.Status != null)
            {
                // 0-未读, 1-已读
                if (queryDto.Status.Value == 0)
                {
                    // Status here means read state rather than mail status: 0 keeps unread rows, 1
                    // keeps read rows, and any other value applies no filter at all.
                    query = query.Where(r => !r.IsRead);
                }
                else if (queryDto.Status.Value == 1)
                {
                    query = query.Where(r => r.IsRead);
                }
            }

            if (!string.IsNullOrEmpty(queryDto.Keyword))
            {
                // The keyword search runs against the linked sent mail's Title and Content.
                query = query.Where(r => r.SentMail.Title.Contains(queryDto.Keyword) || r.SentMail.Content.Contains(queryDto.Keyword));
            }

            if (queryDto.StartDate != null)
            {
                // The date range here bounds ReceivedAt inclusively, not the sender's SentAt.
                query = query.Where(r => r.ReceivedAt >= queryDto.StartDate.Value);
            }

            if (queryDto.EndDate != null)
            {
                query = query.Where(r => r.ReceivedAt <= queryDto.EndDate.Value);
            }

            // 排序
            query = query.OrderByDescending(r => r.ReceivedAt);

            // 分页
            var total = await query.CountAsync();
            // Same 1-based paging as GetSentMailsAsync, ordered newest received first: PageIndex 1
            // with PageSize 20 skips nothing and returns up to 20 rows.
            var mails = await query
                .Skip((queryDto.PageIndex - 1) * queryDto.PageSize)
                .Take(queryDto.PageSize)
                .ToListAsync();

            // MapToReceivedMailResponseDto dereferences SentMail directly, so it relies on the
            // Include above having loaded it.
            var result = mails.Select(MapToReceivedMailResponseDto).ToList();
            var pagedResponse = new PagedResponse<ReceivedMailResponseDto>(result, queryDto.PageIndex, queryDto.PageSize, total);

            return ApiResponse<PagedResponse<ReceivedMailResponseDto>>.SuccessResult(pagedResponse);
        }

        /// <summary>
        /// 获取接收邮件详情
        /// </summary>
        public async Task<ApiResponse<ReceivedMailResponseDto>> GetReceivedMailByIdAsync(int userId, int mailId)
        {
            // The match is on the received row's own Id, not its SentMailId, and on RecipientId,
            // so this method only returns a row to its recipient.
            var mail = await _context.ReceivedMails
                .Include(r => r.SentMail)
                .ThenInclude(m => m.Sender)
                .FirstOrDefaultAsync(r => r.Id == mailId && r.RecipientId == userId);

            if (mail == null)
            {
                return ApiResponse<ReceivedMailResponseDto>.ErrorResult("邮件不存在");
            }

            var result = MapToReceivedMailResponseDto(mail);
            return ApiResponse<ReceivedMailResponseDto>.SuccessResult(result);
        }

        /// <summary>
        /// 标记接收邮件为已读
        /// 邮件已读状态更新 - 确保打开接收邮件时更新IsRead和ReadAt
        /// </summary>
        public async Task<ApiResponse<bool>> MarkReceivedMailAsReadAsync(int userId, int mailId)
        {
            var mail = await _context.ReceivedMails.FirstOrDefaultAsync(r => r.Id == mailId && r.RecipientId == userId);
            if (mail == null)
            {
                return ApiResponse<bool>.ErrorResult("邮件不存在");
            }

            // Only the first call sets ReadAt and saves. Repeat calls succeed without touching the
            // database, so ReadAt keeps the time of the first read.
            if (!mail.IsRead)
            {
                mail.IsRead = true;
                mail.ReadAt = DateTime.UtcNow;
                await _context.SaveChangesAsync();
            }

            return ApiResponse<bool>.SuccessResult(true, "邮件已标记为已读");
        }

        // 内部方法实现（为了兼容控制器调用）
        public Task<ApiResponse<SentMailResponseDto>> GetMailByIdAsync(int userId, int mailId)
        {
            // GetMailByIdAsync and GetMailsAsync are thin delegates that act on sent mail.
            return GetSentMailByIdAsync(userId, mailId);
        }

        public Task<ApiResponse<PagedResponse<SentMailResponseDto>>> GetMailsAsync(int userId, MailListQueryDto queryDto)
        {
            return GetSentMailsAsync(userId, queryDto);
        }

        public Task<ApiResponse<bool>> MarkAsReadAsync(int userId, int mailId)
        {
            // Unlike the two delegates above, this one acts on received mail.
            return MarkReceivedMailAsReadAsync(userId, mailId);
        }

        /// <summary>
        /// 撤销邮件
        /// </summary>
        public async Task<ApiResponse<bool>> RevokeMailAsync(int userId, int mailId)
        {
            var mail = await _context.SentMails.FirstOrDefaultAsync(m => m.Id == mailId && m.SenderId == userId);
            if (mail == null)
            {
                return ApiResponse<bool>.ErrorResult("邮件不存在");
            }

            // 只允许撤销未投递的邮件
            if (mail.Status >= (int)MailStatusEnum.DELIVERING)
            {
                return ApiResponse<bool>.ErrorResult("已投递的邮件不能撤销");
            }

            // 更新邮件状态为已撤销(4)
            mail.Status = 4;
            // Status 4 is written as a bare number, and none of the mapping helpers name it:
            // GetStatusText shows it as 未知 and the capsule mappers as UNKNOWN. The mail is saved
            // before the capsule lookup, so if the second save fails, the mail stays revoked and
            // its capsule keeps its old status.
            await _context.SaveChangesAsync();

            // 更新相关胶囊状态
            var capsule = await _context.TimeCapsules.FirstOrDefaultAsync(tc => tc.SentMailId == mailId);
            // Capsule status 3 hides the capsule; a mail without a capsule is still revoked
            // successfully.
            if (capsule != null)
            {
                capsule.Status = 3; // 隐藏状态
                await _context.SaveChangesAsync();
            }

            return ApiResponse<bool>.SuccessResult(true, "邮件已撤销");
        }

        /// <summary>
        /// 保存邮件到时间胶囊
        /// 邮件保存与数据一致性 - 确保保存后邮件状态为DRAFT且有唯一ID
        /// </summary>
        public async Task<ApiResponse<SaveToCapsuleResponseDto>> SaveToCapsuleAsync(int userId, SaveToCapsuleDto saveToCapsuleDto)
        {
            // 验证收件人
            if (saveToCapsuleDto.RecipientType == RecipientTypeEnum.SPECIFIC && string.IsNullOrEmpty(saveToCapsuleDto.RecipientEmail))
            {
                // A SPECIFIC recipient must come with an email here, whereas CreateMailAsync
                // accepts that case and leaves RecipientId null.
                return ApiResponse<SaveToCapsuleResponseDto>.ErrorResult("指定收件人时，收件人邮箱是必填项");
            }

            // 验证发送时间必须是未来时间
            if (saveToCapsuleDto.SendTime.HasValue && saveToCapsuleDto.SendTime.Value <= DateTime.UtcNow)
            {
                // SendTime is optional. Without it, DeliveryTime defaults to one day after now, so
                // a save at 10:00 UTC gets a delivery time of 10:00 UTC the next day.
                return ApiResponse<SaveToCapsuleResponseDto>.ErrorResult("发送时间必须是未来时间");
            }

            // 查找收件人ID
            int? recipientId = null;
            if (saveToCapsuleDto.RecipientType == RecipientTypeEnum.SPECIFIC && !string.IsNullOrEmpty(saveToCapsuleDto.RecipientEmail))
            {
                // An email that matches no user rejects the request before any row is created.
                var recipient = await _context.Users.FirstOrDefaultAsync(u => u.Email == saveToCapsuleDto.RecipientEmail);
                if (recipient == null)
                {
                    return ApiResponse<SaveToCapsuleResponseDto>.ErrorResult("收件人不存在");
                }
                recipientId = recipient.Id;
            }

            // 创建邮件草稿
            var sentMail = new SentMail
            {
                Title = saveToCapsuleDto.Title,
                Content = saveToCapsuleDto.Content,
                SenderId = userId,
                RecipientType = (int)saveToCapsuleDto.RecipientType,
                RecipientId = recipientId,
                DeliveryTime = saveToCapsuleDto.SendTime ?? DateTime.UtcNow.AddDays(1), // 默认1天后
                SentAt = DateTime.UtcNow,
                Status = (int)MailStatusEnum.DRAFT, // 保存后默认为草稿状态
                CreatedAt = DateTime.UtcNow,
                TriggerType = (int)saveToCapsuleDto.TriggerType,
                TriggerDetails = saveToCapsuleDto.TriggerCondition != null 
                    ? System.Text.Json.JsonSerializer.Serialize(saveToCapsuleDto.TriggerCondition) 
                    : null,
                Attachments = saveToCapsuleDto.Attachments != null 
                    ? System.Text.Json.JsonSerializer.Serialize(saveToCapsuleDto.Attachments) 
                    : null,
                IsEncrypted = saveToCapsuleDto.IsEncrypted,
                Theme = saveToCapsuleDto.CapsuleStyle
            };

            // Status is DRAFT whether or not SendTime was given. TriggerCondition and Attachments
            // are stored as JSON text written by System.Text.Json, which the detail mapper parses
            // back. Saving here yields the Id that the capsule below references.
            _context.SentMails.Add(sentMail);
            await _context.SaveChangesAsync();

            // 创建时间胶囊
            var timeCapsule = new TimeCapsule
            {
                UserId = userId,
                SentMailId = sentMail.Id,
                Status = (int)MailStatusEnum.DRAFT, // 初始状态为草稿
                CreatedAt = DateTime.UtcNow,
                PositionX = 0.5, // 默认位置
                PositionY = 0.5,
                PositionZ = 0.5,
                Style = saveToCapsuleDto.CapsuleStyle,
                GlowIntensity = 0.8f // 默认发光强度
            };

            // The capsule takes the mail's DRAFT code as its status, sits at 0.5 on each axis, and
            // copies CapsuleStyle, which is also stored as the mail's Theme.
            _context.TimeCapsules.Add(timeCapsule);
            await _context.SaveChangesAsync();

            // 构建响应
            var responseDto = new SaveToCapsuleResponseDto
            {
                Id = sentMail.Id,
                MailId = sentMail.Id.ToString(),
                CapsuleId = timeCapsule.Id.ToString(),
                Status = "DRAFT",
                CreatedAt = sentMail.CreatedAt
            };

            // Id and MailId carry the same mail id, once as a number and once as text; CapsuleId
            // is the new capsule's id as text.
            return ApiResponse<SaveToCapsuleResponseDto>.SuccessResult(responseDto, "邮件已存入胶囊");
        }

        /// <summary>
        /// 获取时间胶囊邮件列表（仅草稿状态）
        /// </summary>
        public async Task<ApiResponse<PagedResponse<CapsuleMailListResponseDto>>> GetCapsuleMailsAsync(int userId, MailListQueryDto queryDto)
        {
            // Only the caller's DRAFT mail is listed, with the TimeCapsule loaded alongside Sender
            // and Recipient. The optional filters below match those of GetSentMailsAsync and are
            // ANDed onto this base condition, so a Status filter can only narrow results within
            // DRAFT.
            var query = _context.SentMails
                .Where(m => m.SenderId == userId && m.Status == (int)MailStatusEnum.DRAFT) // 仅草稿状态
                .Include(m => m.Sender)
                .Include(m => m.Recipient)
                .Include(m => m.TimeCapsule)
                .AsQueryable();

            // 状态过滤
            if (queryDto.Status.HasValue)
            {
                query = query.Where(m => m.Status == queryDto.Status.Value);
            }

            // 收件人类型过滤
            if (queryDto.RecipientType.HasValue)
            {
                query = query.Where(m => m.RecipientType == queryDto.RecipientType.Value);
            }

            // 关键词搜索
            if (!string.IsNullOrEmpty(queryDto.Keyword))
            {
                query = query.Where(m => m.Title.Contains(queryDto.Keyword) || m.Content.Contains(queryDto.Keyword));
            }

            // 时间范围过滤
            if (queryDto.StartDate.HasValue)
            {
                query = query.Where(m => m.SentAt >= queryDto.StartDate.Value);
            }

            if (queryDto.EndDate.HasValue)
            {
                query = query.Where(m => m.SentAt <= queryDto.EndDate.Value);
            }

            // 排序
            query = query.OrderByDescending(m => m.SentAt);

            // 分页
            var total = await query.CountAsync();
            // Paging and the total follow the same 1-based rule as the other list methods.
            var mails = await query
                .Skip((queryDto.PageIndex - 1) * queryDto.PageSize)
                .Take(queryDto.PageSize)
                .ToListAsync();

            // Each mail becomes a list item through MapToCapsuleMailListResponseDto, which leaves
            // Content out.
            var capsuleMails = mails.Select(MapToCapsuleMailListResponseDto).ToList();
            var pagedResponse = new PagedResponse<CapsuleMailListResponseDto>(capsuleMails, queryDto.PageIndex, queryDto.PageSize, total);

            return ApiResponse<PagedResponse<CapsuleMailListResponseDto>>.SuccessResult(pagedResponse);
        }

        /// <summary>
        /// 获取时间胶囊邮件详情
        /// </summary>
        public async Task<ApiResponse<CapsuleMailDetailResponseDto>> GetCapsuleMailByIdAsync(int userId, int mailId)
        {
            // Unlike the capsule list, this lookup has no status condition, so any of the caller's
            // sent mail can be read as a capsule detail.
            var mail = await _context.SentMails
                .Include(m => m.Sender)
                .Include(m => m.Recipient)
                .Include(m => m.TimeCapsule)
                .FirstOrDefaultAsync(m => m.Id == mailId && m.SenderId == userId);

            if (mail == null)
            {
                return ApiResponse<CapsuleMailDetailResponseDto>.ErrorResult("邮件不存在");
            }

            var responseDto = MapToCapsuleMailDetailResponseDto(mail);
            return ApiResponse<CapsuleMailDetailResponseDto>.SuccessResult(responseDto);
        }

        /// <summary>
        /// 编辑时间胶囊邮件
        /// </summary>
        public async Task<ApiResponse<CapsuleMailDetailResponseDto>> UpdateCapsuleMailAsync(int userId, int mailId, UpdateCapsuleMailDto updateDto)
        {
            // TimeCapsule is loaded so a style change can be copied onto it, and Sender and
            // Recipient are loaded so the response can be mapped from this same entity without
            // another query.
            var mail = await _context.SentMails
                .Include(m => m.Sender)
                .Include(m => m.Recipient)
                .Include(m => m.TimeCapsule)
                .FirstOrDefaultAsync(m => m.Id == mailId && m.SenderId == userId);

            if (mail == null)
            {
                return ApiResponse<CapsuleMailDetailResponseDto>.ErrorResult("邮件不存在");
            }

            // 只能编辑草稿状态的邮件
            if (mail.Status != (int)MailStatusEnum.DRAFT)
            {
                // Only an exact DRAFT status is editable here, while UpdateMailAsync accepts any
                // status below DELIVERING.
                return ApiResponse<CapsuleMailDetailResponseDto>.ErrorResult("只有草稿状态的邮件才能编辑");
            }

            // 更新邮件信息
            if (!string.IsNullOrEmpty(updateDto.Title)) mail.Title = updateDto.Title;
            // Title, Content and CapsuleStyle are skipped when null or empty, so this method
            // cannot blank them.
            if (!string.IsNullOrEmpty(updateDto.Content)) mail.Content = updateDto.Content;
            
            if (updateDto.RecipientType.HasValue)
            {
                // RecipientType is set even when no email is supplied; in that case, or for any
                // non-SPECIFIC type, RecipientId keeps its previous value.
                mail.RecipientType = (int)updateDto.RecipientType.Value;
                
                // 如果是指定收件人，需要查找收件人ID
                if (updateDto.RecipientType.Value == RecipientTypeEnum.SPECIFIC && !string.IsNullOrEmpty(updateDto.RecipientEmail))
                {
                    var recipient = await _context.Users.FirstOrDefaultAsync(u => u.Email == updateDto.RecipientEmail);
                    if (recipient == null)
                    {
                        // Returning here, or on a past SendTime below, skips SaveChangesAsync, so
                        // fields already assigned on the tracked entity are not saved by this
                        // call.
                        return ApiResponse<CapsuleMailDetailResponseDto>.ErrorResult("收件人不存在");
                    }
                    mail.RecipientId = recipient.Id;
                }
            }

            if (updateDto.SendTime.HasValue)
            {
                if (updateDto.SendTime.Value <= DateTime.UtcNow)
                {
                    return ApiResponse<CapsuleMailDetailResponseDto>.ErrorResult("发送时间必须是未来时间");
                }
                mail.DeliveryTime = updateDto.SendTime.Value;
            }

            if (updateDto.TriggerType.HasValue) mail.TriggerType = (int)updateDto.TriggerType.Value;
            // The trigger condition and attachments are serialized to JSON text again and replace
            // the stored value as a whole.
            if (updateDto.TriggerCondition != null) mail.TriggerDetails = System.Text.Json.JsonSerializer.Serialize(updateDto.TriggerCondition);
            if (updateDto.Attachments != null) mail.Attachments = System.Text.Json.JsonSerializer.Serialize(updateDto.Attachments);
            if (updateDto.IsEncrypted.HasValue) mail.IsEncrypted = updateDto.IsEncrypted.Value;
            
            if (!string.IsNullOrEmpty(updateDto.CapsuleStyle))
            {
                mail.Theme = updateDto.CapsuleStyle;
                // The style is copied onto the capsule so the mail's Theme and the capsule's Style
                // match; both go out in the one save below.
                if (mail.TimeCapsule != null)
                {
                    mail.TimeCapsule.Style = updateDto.CapsuleStyle;
                }
            }

            await _context.SaveChangesAsync();

            // Mapped from the in-memory entity that was just saved, so the response shows the new
            // values without another query.
            var responseDto = MapToCapsuleMailDetailResponseDto(mail);
            return ApiResponse<CapsuleMailDetailResponseDto>.SuccessResult(responseDto, "胶囊邮件更新成功");
        }

        /// <summary>
        /// 撤销胶囊邮件
        /// </summary>
        public async Task<ApiResponse<bool>> RevokeCapsuleMailAsync(int userId, int mailId)
        {
            var mail = await _context.SentMails
                .Include(m => m.TimeCapsule)
                .FirstOrDefaultAsync(m => m.Id == mailId && m.SenderId == userId);

            if (mail == null)
            {
                return ApiResponse<bool>.ErrorResult("邮件不存在");
            }

            // 只有未投递的邮件才能撤销
            if (mail.Status >= (int)MailStatusEnum.DELIVERING)
            {
                return ApiResponse<bool>.ErrorResult("已投递的邮件不能撤销");
            }

            // 撤销邮件：设置状态为已撤销(4)，同时隐藏时间胶囊
            mail.Status = 4;

            // Same two-step save as RevokeMailAsync, except that the capsule comes from the
            // Include rather than from a second lookup.
            await _context.SaveChangesAsync();

            // 隐藏时间胶囊
            if (mail.TimeCapsule != null)
            {
                mail.TimeCapsule.Status = 3; // 隐藏状态
                await _context.SaveChangesAsync();
            }

            return ApiResponse<bool>.SuccessResult(true, "胶囊邮件已撤销");
        }

        // 映射方法
        /// <summary>
        /// 映射到时间胶囊邮件列表响应
        /// </summary>
        private static CapsuleMailListResponseDto MapToCapsuleMailListResponseDto(SentMail mail)
        {
            // Status codes 0 to 3 become names and anything else becomes UNKNOWN. A null Recipient
            // yields an empty UserInfoDto, but Sender is mapped directly, so it must be loaded.
            // Countdown is given only for PENDING mail, as seconds until delivery truncated toward
            // zero: 90.7 seconds left gives 90, and a time 5.2 seconds past gives -5.
            return new CapsuleMailListResponseDto
            {
                MailId = mail.Id.ToString(),
                Title = mail.Title,
                Sender = MapToUserInfoDto(mail.Sender),
                Recipient = mail.Recipient != null ? MapToUserInfoDto(mail.Recipient) : new UserInfoDto(),
                SendTime = mail.SentAt,
                DeliveryTime = mail.DeliveryTime,
                Status = mail.Status switch
                {
                    0 => "DRAFT",
                    1 => "PENDING", 
                    2 => "DELIVERING",
                    3 => "DELIVERED",
                    _ => "UNKNOWN"
                },
                HasAttachments = !string.IsNullOrEmpty(mail.Attachments),
                IsEncrypted = mail.IsEncrypted,
                CapsuleStyle = mail.Theme ?? "default",
                Countdown = mail.Status == (int)MailStatusEnum.PENDING ? 
                    (int?)(mail.DeliveryTime - DateTime.UtcNow).TotalSeconds : null
            };
        }

        /// <summary>
        /// 映射到时间胶囊邮件详情响应
        /// </summary>
        private static CapsuleMailDetailResponseDto MapToCapsuleMailDetailResponseDto(SentMail mail)
        {
            // 解析附件
            var attachments = new List<AttachmentDto>();
            // Each element of the stored JSON array becomes one attachment whose Url is the
            // element's ToString, so the string element "a.png" gives the Url a.png. Type is fixed
            // to IMAGE and Size to 0, and Id is a fresh Guid, so attachment ids differ on every
            // request.
            if (!string.IsNullOrEmpty(mail.Attachments))
            {
                try
                {
                    // Malformed JSON, or a value that is not an array, is swallowed by the empty
                    // catch and leaves the attachment list empty.
                    var attachmentList = System.Text.Json.JsonSerializer.Deserialize<List<object>>(mail.Attachments);
                    if (attachmentList != null)
                    {
                        attachments = attachmentList.Select(a => new AttachmentDto
                        {
                            Id = Guid.NewGuid().ToString(), // 生成临时ID
                            Type = "IMAGE", // 默认类型
                            Url = a.ToString() ?? "",
                            Size = 0
                        }).ToList();
                    }
                }
                catch { }
            }

            // 解析触发条件
            object? triggerCondition = null;
            if (!string.IsNullOrEmpty(mail.TriggerDetails))
            {
                try
                {
                    // The trigger details are returned as a parsed JSON value; unparseable text
                    // leaves TriggerCondition null instead of failing the request.
                    triggerCondition = System.Text.Json.JsonSerializer.Deserialize<object>(mail.TriggerDetails);
                }
                catch { }
            }

            // TriggerType codes 0 to 2 become TIME, LOCATION and EVENT, and others become UNKNOWN.
            // CanEdit is true only for DRAFT, matching the check in UpdateCapsuleMailAsync, and
            // CanRevoke is true for any status up to PENDING.
            return new CapsuleMailDetailResponseDto
            {
                MailId = mail.Id.ToString(),
                Title = mail.Title,
                Content = mail.Content,
                Sender = MapToUserInfoDto(mail.Sender),
                Recipient = mail.Recipient != null ? MapToUserInfoDto(mail.Recipient) : new UserInfoDto(),
                SendTime = mail.SentAt,
                DeliveryTime = mail.DeliveryTime,
                Status = mail.Status switch
                {
                    0 => "DRAFT",
                    1 => "PENDING",
                    2 => "DELIVERING", 
                    3 => "DELIVERED",
                    _ => "UNKNOWN"
                },
                TriggerType = mail.TriggerType switch
                {
                    0 => "TIME",
                    1 => "LOCATION", 
                    2 => "EVENT",
                    _ => "UNKNOWN"
                },
                TriggerCondition = triggerCondition,
                Attachments = attachments,
                IsEncrypted = mail.IsEncrypted,
                CapsuleStyle = mail.Theme ?? "default",
                CreatedAt = mail.CreatedAt,
                CanEdit = mail.Status == (int)MailStatusEnum.DRAFT,
                CanRevoke = mail.Status <= (int)MailStatusEnum.PENDING
            };
        }

        /// <summary>
        /// 映射到用户信息DTO
        /// </summary>
        private static UserInfoDto MapToUserInfoDto(User user)
        {
            // The user must not be null: Username and Email are read directly, and only a null
            // Avatar is replaced with an empty string.
            return new UserInfoDto
            {
                UserId = user.Id,
                Username = user.Username,
                Avatar = user.Avatar ?? "",
                Email = user.Email
            };
        }

        /// <summary>
        /// 获取发送邮件（包含详情）
        /// </summary>
        private async Task<SentMailResponseDto> GetSentMailWithDetailsAsync(int mailId)
        {
            // Looks up the mail by id alone, with no owner condition; both callers pass the id of
            // a mail they have just saved for the caller.
            var mail = await _context.SentMails
                .Include(m => m.Sender)
                .Include(m => m.Recipient)
                .FirstOrDefaultAsync(m => m.Id == mailId);

            return MapToSentMailResponseDto(mail);
        }

        /// <summary>
        /// 映射到发送邮件响应DTO
        /// </summary>
        private static SentMailResponseDto MapToSentMailResponseDto(SentMail mail)
        {
            // Usernames fall back to empty strings when Sender or Recipient is not loaded.
            // DaysUntilDelivery truncates toward zero: 2.9 days left gives 2 and half a day
            // overdue gives 0, so only delivery times a full day or more in the past turn
            // negative.
            return new SentMailResponseDto
            {
                Id = mail.Id,
                Title = mail.Title,
                Content = mail.Content,
                SenderId = mail.SenderId,
                SenderUsername = mail.Sender?.Username ?? "",
                RecipientType = mail.RecipientType,
                RecipientId = mail.RecipientId,
                RecipientUsername = mail.Recipient?.Username ?? "",
                SentAt = mail.SentAt,
                DeliveryTime = mail.DeliveryTime,
                Status = mail.Status,
                StatusText = GetStatusText(mail.Status),
                TriggerType = mail.TriggerType,
                TriggerTypeText = GetTriggerTypeText(mail.TriggerType),
                TriggerDetails = mail.TriggerDetails,
                Attachments = mail.Attachments,
                IsEncrypted = mail.IsEncrypted,
                Theme = mail.Theme,
                RecipientTypeText = GetRecipientTypeText(mail.RecipientType),
                DaysUntilDelivery = (int)(mail.DeliveryTime - DateTime.UtcNow).TotalDays
            };
        }

        /// <summary>
        /// 映射到接收邮件响应DTO
        /// </summary>
        private static ReceivedMailResponseDto MapToReceivedMailResponseDto(ReceivedMail receivedMail)
        {
            // Title, Content, SentAt and Theme come from the linked sent mail, so SentMail must be
            // loaded; only the sender name tolerates a missing Sender.
            return new ReceivedMailResponseDto
            {
                Id = receivedMail.Id,
                SentMailId = receivedMail.SentMailId,
                Title = receivedMail.SentMail.Title,
                Content = receivedMail.SentMail.Content,
                SenderUsername = receivedMail.SentMail.Sender?.Username ?? "",
                SentAt = receivedMail.SentMail.SentAt,
                ReceivedAt = receivedMail.ReceivedAt,
                IsRead = receivedMail.IsRead,
                ReadAt = receivedMail.ReadAt,
                IsReplied = receivedMail.IsReplied,
                ReplyMailId = receivedMail.ReplyMailId,
                Theme = receivedMail.SentMail.Theme
            };
        }

        /// <summary>
        /// 获取状态文本
        /// </summary>
        private static string GetStatusText(int status)
        {
            // Numeric status codes 0 to 3 map to display text; any other code, such as the 4
            // written by the revoke methods, shows as 未知.
            return status switch
            {
                0 => "草稿",
                1 => "已发送(待投递)",
                2 => "投递中",
                3 => "已送达",
                _ => "未知"
            };
        }

        /// <summary>
        /// 获取收件人类型文本
        /// </summary>
        private static string GetRecipientTypeText(int recipientType)
        {
            // Codes 0 to 2 name the recipient kinds; any other code gives 未知.
            return recipientType switch
            {
                0 => "自己",
                1 => "指定用户",
                2 => "公开时间胶囊",
                _ => "未知"
            };
        }

        /// <summary>
        /// 获取触发类型文本
        /// </summary>
        private static string GetTriggerTypeText(int triggerType)
        {
            // Trigger codes 0 to 2 map to time, place and event text, the same order the capsule
            // detail mapper uses for TIME, LOCATION and EVENT.
            return triggerType switch
            {
                0 => "时间",
                1 => "地点",
                2 => "事件",
                _ => "未知"
            };
        }

        /// <summary>
        /// 将邮件设置为发送至未来
        /// </summary>
        /// <param name="userId">当前用户ID</param>
        /// <param name="sendToFutureDto">设置信息</param>
        /// <returns>设置结果</returns>
        public async Task<ApiResponse<SendToFutureResponseDto>> SendToFutureAsync(int userId, SendToFutureDto sendToFutureDto)
        {
            // 验证投递时间必须是未来时间
            if (sendToFutureDto.DeliveryTime <= DateTime.UtcNow)
            {
                // The time check runs before the database lookup, so a past time is rejected even
                // for a mail id that does not exist.
                return ApiResponse<SendToFutureResponseDto>.ErrorResult("投递时间必须是未来时间");
            }

            // 查找邮件
            var mail = await _context.SentMails
                .Include(m => m.Sender)
                .Include(m => m.TimeCapsule)
                .FirstOrDefaultAsync(m => m.Id == sendToFutureDto.MailId && m.SenderId == userId);

            if (mail == null)
            {
                return ApiResponse<SendToFutureResponseDto>.ErrorResult("邮件不存在");
            }

            // 验证邮件状态（只允许草稿邮件设置为待投递）
            if (mail.Status != (int)MailStatusEnum.DRAFT)
            {
                // Only DRAFT mail can move to PENDING here, so a second call on the same mail
                // fails with this error.
                return ApiResponse<SendToFutureResponseDto>.ErrorResult("只有草稿状态的邮件可以设置为发送至未来");
            }

            // 更新邮件状态和投递时间
            mail.DeliveryTime = sendToFutureDto.DeliveryTime;
            mail.Status = (int)MailStatusEnum.PENDING;
            // Resetting SentAt to the moment of scheduling moves the mail within the
            // SentAt-ordered lists and date filters.
            mail.SentAt = DateTime.UtcNow; // 更新为设置时间

            // The mail update is saved before the capsule is written. The two saves are separate,
            // as in CreateMailAsync.
            await _context.SaveChangesAsync();

            // 创建时间胶囊；草稿已有胶囊时（一封邮件至多一个），沿用它（保留样式与位置），只改为显示状态和时间触发类型
            var timeCapsule = new TimeCapsule
            {
                UserId = userId,
                SentMailId = mail.Id,
                PositionX = 0,
                PositionY = 0,
                PositionZ = 0,
                Status = 1, // 显示状态
                Type = 0    // 时间触发类型
            };
            // The template above is inserted only when no capsule exists; otherwise only its
            // Status and Type values are copied, so a capsule created by SaveToCapsuleAsync keeps
            // its 0.5 coordinates, while a new capsule starts at 0.
            if (mail.TimeCapsule != null)
            {
                mail.TimeCapsule.Status = timeCapsule.Status;
                mail.TimeCapsule.Type = timeCapsule.Type;
            }
            else
            {
                _context.TimeCapsules.Add(timeCapsule);
            }
            // Saves either the changed capsule fields or the new capsule row.
            await _context.SaveChangesAsync();

            // 构建响应
            var responseDto = new SendToFutureResponseDto
            {
                MailId = mail.Id,
                Title = mail.Title,
                DeliveryTime = mail.DeliveryTime,
                Status = GetStatusText(mail.Status),
                SentAt = mail.SentAt
            };

            // The Status text comes from GetStatusText, the Chinese labels, not the English names
            // used by the capsule mappers.
            return ApiResponse<SendToFutureResponseDto>.SuccessResult(responseDto, "邮件已设置为发送至未来");
        }
    }
}
