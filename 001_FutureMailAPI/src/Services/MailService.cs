/*
 * Stores and reads one user's sent, received and capsule mail through the EF Core context, turning
 * each row into a response DTO and each outcome into an ApiResponse. Every by-id lookup filters on
 * the caller's userId and IsDeleted == 0, so another user's row or a soft-deleted one answers 404
 * just like a wrong id. Sent mail goes from Draft to Pending through SendToFutureAsync and can be
 * revoked unless it is Sent. Only Sent mail can be copied into a Locked capsule by
 * SaveToCapsuleAsync, and only Locked capsules can be edited or revoked. Each method with its own
 * body catches its exceptions and returns them as 500 responses carrying the exception message.
 */
using Microsoft.EntityFrameworkCore;
using FutureMailAPI.Data;
using FutureMailAPI.DTOs;
using FutureMailAPI.Models;

namespace FutureMailAPI.Services;

public partial class MailService : IMailService
{
    /// <summary>
    /// Creates a sent-mail row in Draft status for userId. The DTO's SendTime is stored as given,
    /// but the mail is not scheduled until SendToFutureAsync moves it to Pending.
    /// </summary>
    public async Task<ApiResponse<SentMailResponseDto>> CreateMailAsync(int userId, SentMailCreateDto createDto)
    {
        try
        {
            var sentMail = new SentMail
            {
                UserId = userId,
                RecipientEmail = createDto.RecipientEmail,
                Subject = createDto.Subject,
                Body = createDto.Body,
                SendTime = createDto.SendTime,
                CreatedAt = DateTime.UtcNow,
                Status = SentMailStatus.Draft
            };

            _context.SentMails.Add(sentMail);
            // The save fills sentMail.Id with the database-generated key, which is why the
            // response DTO is built only after it.
            await _context.SaveChangesAsync();

            var responseDto = new SentMailResponseDto
            {
                Id = sentMail.Id,
                RecipientEmail = sentMail.RecipientEmail,
                Subject = sentMail.Subject,
                Body = sentMail.Body,
                SendTime = sentMail.SendTime,
                CreatedAt = sentMail.CreatedAt,
                UpdatedAt = sentMail.UpdatedAt,
                Status = sentMail.Status
            };

            // Success responses pass 0 as the third argument and the data last. The error
            // responses in this class repeat the status code in that position and carry no data.
            return new ApiResponse<SentMailResponseDto>(200, "邮件创建成功", 0, responseDto);
        }
        catch (Exception ex)
        {
            // Any exception, such as a database failure during the save, becomes a 500 response
            // whose message appends ex.Message. Nothing is rethrown to the caller.
            return new ApiResponse<SentMailResponseDto>(500, $"创建邮件失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// Pages the user's non-deleted sent mail, newest SendTime first, optionally narrowed by Search
    /// (subject or recipient) and by Status.
    /// </summary>
    public async Task<ApiResponse<PagedResponse<SentMailResponseDto>>> GetSentMailsAsync(int userId, MailListQueryDto queryDto)
    {
        try
        {
            // The base filter comes first and the optional filters are added onto the same query,
            // so the count and the page below see identical conditions.
            var query = _context.SentMails
                .Where(m => m.UserId == userId && m.IsDeleted == 0);

            // 应用搜索条件
            if (!string.IsNullOrWhiteSpace(queryDto.Search))
            {
                // A row matches when either field contains the text. The filter is added only when
                // Search has non-whitespace content.
                query = query.Where(m => 
                    m.Subject.Contains(queryDto.Search) || 
                    m.RecipientEmail.Contains(queryDto.Search));
            }

            // 应用状态筛选
            if (queryDto.Status.HasValue)
            {
                // When Status is absent, every status is listed, including Draft and Revoked.
                query = query.Where(m => m.Status == queryDto.Status.Value);
            }

            // 计算总数
            var totalCount = await query.CountAsync();

            // 排序和分页
            var mails = await query
                .OrderByDescending(m => m.SendTime)
                .Skip((queryDto.PageNum - 1) * queryDto.PageSize)
                .Take(queryDto.PageSize)
                .Select(m => new SentMailResponseDto
                {
                    Id = m.Id,
                    RecipientEmail = m.RecipientEmail,
                    Subject = m.Subject,
                    Body = m.Body,
                    SendTime = m.SendTime,
                    CreatedAt = m.CreatedAt,
                    UpdatedAt = m.UpdatedAt,
                    Status = m.Status
                })
                .ToListAsync();

            // Total counts all matching rows, not just this page. With 23 matches, PageNum 3 and
            // PageSize 10, Skip is (3-1)*10 = 20, so the page holds 3 items while Total stays 23.
            // PageNum is treated as 1-based.
            var pagedResponse = new PagedResponse<SentMailResponseDto>
            {
                List = mails,
                Total = totalCount,
                Page = queryDto.PageNum,
                PageSize = queryDto.PageSize
            };

            return new ApiResponse<PagedResponse<SentMailResponseDto>>(200, "查询成功", 0, pagedResponse);
        }
        catch (Exception ex)
        {
            return new ApiResponse<PagedResponse<SentMailResponseDto>>(500, $"查询失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// The projection runs inside the query, so only the DTO's columns are read and no tracked
    /// entity is created.
    /// </summary>
    public async Task<ApiResponse<SentMailResponseDto>> GetSentMailByIdAsync(int userId, int mailId)
    {
        try
        {
            var sentMail = await _context.SentMails
                .Where(m => m.Id == mailId && m.UserId == userId && m.IsDeleted == 0)
                .Select(m => new SentMailResponseDto
                {
                    Id = m.Id,
                    RecipientEmail = m.RecipientEmail,
                    Subject = m.Subject,
                    Body = m.Body,
                    SendTime = m.SendTime,
                    CreatedAt = m.CreatedAt,
                    UpdatedAt = m.UpdatedAt,
                    Status = m.Status
                })
                .FirstOrDefaultAsync();

            // A row that exists but belongs to another user or is soft-deleted also lands here, so
            // the caller cannot tell those cases from a wrong id.
            if (sentMail == null)
            {
                return new ApiResponse<SentMailResponseDto>(404, "邮件不存在", 404);
            }

            return new ApiResponse<SentMailResponseDto>(200, "查询成功", 0, sentMail);
        }
        catch (Exception ex)
        {
            return new ApiResponse<SentMailResponseDto>(500, $"查询失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// Partially updates a Draft mail. Each field in updateDto is applied only when supplied, and
    /// UpdatedAt is stamped before the single save.
    /// </summary>
    public async Task<ApiResponse<SentMailResponseDto>> UpdateMailAsync(int userId, int mailId, SentMailUpdateDto updateDto)
    {
        try
        {
            // The entity is loaded as tracked, with no projection, so the property changes below
            // are written back by SaveChangesAsync.
            var sentMail = await _context.SentMails
                .Where(m => m.Id == mailId && m.UserId == userId && m.IsDeleted == 0)
                .FirstOrDefaultAsync();

            if (sentMail == null)
            {
                return new ApiResponse<SentMailResponseDto>(404, "邮件不存在", 404);
            }

            // 只能修改草稿状态的邮件
            if (sentMail.Status != SentMailStatus.Draft)
            {
                // Pending, Sent and Revoked mail are all refused here, so once a mail is scheduled
                // through SendToFutureAsync its content is frozen.
                return new ApiResponse<SentMailResponseDto>(400, "只能修改草稿状态的邮件", 400);
            }

            // 更新邮件信息
            if (!string.IsNullOrWhiteSpace(updateDto.RecipientEmail))
            {
                // A blank or whitespace-only recipient or subject is ignored rather than applied,
                // so these two fields can never be emptied through an update.
                sentMail.RecipientEmail = updateDto.RecipientEmail;
            }

            if (!string.IsNullOrWhiteSpace(updateDto.Subject))
            {
                sentMail.Subject = updateDto.Subject;
            }

            if (updateDto.Body != null)
            {
                // Body uses only a null check. An empty string replaces the body with empty text,
                // while null leaves it unchanged.
                sentMail.Body = updateDto.Body;
            }

            if (updateDto.SendTime.HasValue)
            {
                // SendTime can be moved while the mail is still a draft. SendToFutureAsync later
                // overwrites it again with its own value.
                sentMail.SendTime = updateDto.SendTime.Value;
            }

            sentMail.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();

            var responseDto = new SentMailResponseDto
            {
                Id = sentMail.Id,
                RecipientEmail = sentMail.RecipientEmail,
                Subject = sentMail.Subject,
                Body = sentMail.Body,
                SendTime = sentMail.SendTime,
                CreatedAt = sentMail.CreatedAt,
                UpdatedAt = sentMail.UpdatedAt,
                Status = sentMail.Status
            };

            return new ApiResponse<SentMailResponseDto>(200, "更新成功", 0, responseDto);
        }
        catch (Exception ex)
        {
            return new ApiResponse<SentMailResponseDto>(500, $"更新失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// Soft-deletes a sent mail whatever its status. The row stays, but every query here filters
    /// IsDeleted == 0, so it vanishes from lists and by-id reads.
    /// </summary>
    public async Task<ApiResponse<bool>> DeleteMailAsync(int userId, int mailId)
    {
        try
        {
            var sentMail = await _context.SentMails
                .Where(m => m.Id == mailId && m.UserId == userId && m.IsDeleted == 0)
                .FirstOrDefaultAsync();

            if (sentMail == null)
            {
                // A second delete of the same id ends here, because the first call already set
                // IsDeleted to 1.
                return new ApiResponse<bool>(404, "邮件不存在", 404);
            }

            // 软删除
            sentMail.IsDeleted = 1;
            sentMail.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();

            return new ApiResponse<bool>(200, "删除成功", 0, true);
        }
        catch (Exception ex)
        {
            return new ApiResponse<bool>(500, $"删除失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// Uses the same paging as GetSentMailsAsync over ReceivedMails, ordered by ReceiveTime. There
    /// is no Status filter, so a Status in queryDto has no effect on this list.
    /// </summary>
    public async Task<ApiResponse<PagedResponse<ReceivedMailResponseDto>>> GetReceivedMailsAsync(int userId, MailListQueryDto queryDto)
    {
        try
        {
            var query = _context.ReceivedMails
                .Where(m => m.UserId == userId && m.IsDeleted == 0);

            // 应用搜索条件
            if (!string.IsNullOrWhiteSpace(queryDto.Search))
            {
                // Search matches the subject or the sender address.
                query = query.Where(m => 
                    m.Subject.Contains(queryDto.Search) || 
                    m.SenderEmail.Contains(queryDto.Search));
            }

            // 计算总数
            var totalCount = await query.CountAsync();

            // 排序和分页
            var mails = await query
                .OrderByDescending(m => m.ReceiveTime)
                .Skip((queryDto.PageNum - 1) * queryDto.PageSize)
                .Take(queryDto.PageSize)
                .Select(m => new ReceivedMailResponseDto
                {
                    Id = m.Id,
                    SenderEmail = m.SenderEmail,
                    Subject = m.Subject,
                    Body = m.Body,
                    ReceiveTime = m.ReceiveTime,
                    IsRead = m.IsRead == 1
                })
                .ToListAsync();

            // As with sent mail, Total is the full match count and Page echoes the requested
            // PageNum.
            var pagedResponse = new PagedResponse<ReceivedMailResponseDto>
            {
                List = mails,
                Total = totalCount,
                Page = queryDto.PageNum,
                PageSize = queryDto.PageSize
            };

            return new ApiResponse<PagedResponse<ReceivedMailResponseDto>>(200, "查询成功", 0, pagedResponse);
        }
        catch (Exception ex)
        {
            return new ApiResponse<PagedResponse<ReceivedMailResponseDto>>(500, $"查询失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// Reads one received mail without changing its read state. Marking it read is the separate
    /// MarkReceivedMailAsReadAsync call.
    /// </summary>
    public async Task<ApiResponse<ReceivedMailResponseDto>> GetReceivedMailByIdAsync(int userId, int mailId)
    {
        try
        {
            // IsRead is stored as an integer and exposed as a bool. Only 1 reads as true; any
            // other value shows as unread.
            var receivedMail = await _context.ReceivedMails
                .Where(m => m.Id == mailId && m.UserId == userId && m.IsDeleted == 0)
                .Select(m => new ReceivedMailResponseDto
                {
                    Id = m.Id,
                    SenderEmail = m.SenderEmail,
                    Subject = m.Subject,
                    Body = m.Body,
                    ReceiveTime = m.ReceiveTime,
                    IsRead = m.IsRead == 1
                })
                .FirstOrDefaultAsync();

            if (receivedMail == null)
            {
                return new ApiResponse<ReceivedMailResponseDto>(404, "邮件不存在", 404);
            }

            return new ApiResponse<ReceivedMailResponseDto>(200, "查询成功", 0, receivedMail);
        }
        catch (Exception ex)
        {
            return new ApiResponse<ReceivedMailResponseDto>(500, $"查询失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// Sets IsRead to 1. An already-read mail still succeeds and gets a fresh UpdatedAt, so the
    /// call can be repeated.
    /// </summary>
    public async Task<ApiResponse<bool>> MarkReceivedMailAsReadAsync(int userId, int mailId)
    {
        try
        {
            var receivedMail = await _context.ReceivedMails
                .Where(m => m.Id == mailId && m.UserId == userId && m.IsDeleted == 0)
                .FirstOrDefaultAsync();

            if (receivedMail == null)
            {
                return new ApiResponse<bool>(404, "邮件不存在", 404);
            }

            receivedMail.IsRead = 1;
            receivedMail.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();

            return new ApiResponse<bool>(200, "标记为已读成功", 0, true);
        }
        catch (Exception ex)
        {
            return new ApiResponse<bool>(500, $"标记为已读失败: {ex.Message}", 500);
        }
    }

    // 保持向后兼容的方法
    public Task<ApiResponse<SentMailResponseDto>> GetMailByIdAsync(int userId, int mailId)
    {
        // Delegates to the sent-mail lookup, so GetMailByIdAsync only ever returns sent mail,
        // never received or capsule mail.
        return GetSentMailByIdAsync(userId, mailId);
    }

    public Task<ApiResponse<PagedResponse<SentMailResponseDto>>> GetMailsAsync(int userId, MailListQueryDto queryDto)
    {
        // Lists sent mail only, with the same filters and paging as GetSentMailsAsync.
        return GetSentMailsAsync(userId, queryDto);
    }

    public Task<ApiResponse<bool>> MarkAsReadAsync(int userId, int mailId)
    {
        // Acts on received mail, not sent mail.
        return MarkReceivedMailAsReadAsync(userId, mailId);
    }

    /// <summary>
    /// Revokes a sent mail unless it is already Sent. Draft, Pending and already-Revoked rows all
    /// pass the check and end up Revoked, with UpdatedAt renewed.
    /// </summary>
    public async Task<ApiResponse<bool>> RevokeMailAsync(int userId, int mailId)
    {
        try
        {
            var sentMail = await _context.SentMails
                .Where(m => m.Id == mailId && m.UserId == userId && m.IsDeleted == 0)
                .FirstOrDefaultAsync();

            if (sentMail == null)
            {
                return new ApiResponse<bool>(404, "邮件不存在", 404);
            }

            if (sentMail.Status == SentMailStatus.Sent)
            {
                return new ApiResponse<bool>(400, "已发送的邮件不能撤回", 400);
            }

            // Revoking is not a soft delete. The row keeps IsDeleted 0 and still appears in
            // GetSentMailsAsync with the Revoked status.
            sentMail.Status = SentMailStatus.Revoked;
            sentMail.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();

            return new ApiResponse<bool>(200, "撤回成功", 0, true);
        }
        catch (Exception ex)
        {
            return new ApiResponse<bool>(500, $"撤回失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// Copies a Sent mail into a new Locked capsule owned by the same user. Only the Title comes
    /// from the DTO; the mail's subject and body are not carried over.
    /// </summary>
    public async Task<ApiResponse<SaveToCapsuleResponseDto>> SaveToCapsuleAsync(int userId, SaveToCapsuleDto saveToCapsuleDto)
    {
        try
        {
            // 查找已发送的邮件
            var sentMail = await _context.SentMails
                .FirstOrDefaultAsync(m => m.Id == saveToCapsuleDto.MailId && m.UserId == userId && m.Status == SentMailStatus.Sent && m.IsDeleted == 0);

            // Draft, Pending or Revoked mail also gets this 404, because Status == Sent is part of
            // the lookup itself.
            if (sentMail == null)
            {
                return new ApiResponse<SaveToCapsuleResponseDto>(404, "邮件不存在", 404);
            }

            // 计算解封时间
            var unlockTime = sentMail.SendTime.AddDays(saveToCapsuleDto.DaysToUnlock);

            // 创建胶囊邮件
            var capsuleMail = new CapsuleMail
            {
                UserId = userId,
                Title = saveToCapsuleDto.Title,
                SendTime = unlockTime,
                Status = CapsuleMailStatus.Locked
            };

            // The computed unlock moment is stored in the capsule's SendTime, not in UnlockTime.
            // For example, a mail sent at day D 09:00 with DaysToUnlock 30 yields a capsule whose
            // SendTime is day D+30 09:00.
            _context.CapsuleMails.Add(capsuleMail);
            // The save assigns capsuleMail.Id, which the response reads below.
            await _context.SaveChangesAsync();

            var response = new SaveToCapsuleResponseDto
            {
                Id = capsuleMail.Id,
                Title = capsuleMail.Title,
                SendTime = capsuleMail.SendTime,
                Status = capsuleMail.Status
            };

            return new ApiResponse<SaveToCapsuleResponseDto>(200, "添加到胶囊邮件成功", 0, response);
        }
        catch (Exception ex)
        {
            return new ApiResponse<SaveToCapsuleResponseDto>(500, $"添加到胶囊邮件失败: {ex.Message}", 500);
        }
    }

    // 胶囊邮件相关方法
    public async Task<ApiResponse<PagedResponse<CapsuleMailListResponseDto>>> GetCapsuleMailsAsync(int userId, MailListQueryDto queryDto)
    {
        try
        {
            // Capsules page like sent mail, but Search matches only Title. Ordering is by
            // SendTime, which for capsules made by SaveToCapsuleAsync is the unlock moment.
            var query = _context.CapsuleMails
                .Where(m => m.UserId == userId && m.IsDeleted == 0);

            // 应用搜索条件
            if (!string.IsNullOrWhiteSpace(queryDto.Search))
            {
                query = query.Where(m => 
                    m.Title.Contains(queryDto.Search));
            }

            // 应用状态筛选
            if (queryDto.Status.HasValue)
            {
                // The same nullable Status from MailListQueryDto is compared with the capsule's
                // status, so one query DTO serves both kinds of mail.
                query = query.Where(m => m.Status == queryDto.Status.Value);
            }

            // 计算总数
            var totalCount = await query.CountAsync();

            // 排序和分页
            var mails = await query
                .OrderByDescending(m => m.SendTime)
                .Skip((queryDto.PageNum - 1) * queryDto.PageSize)
                .Take(queryDto.PageSize)
                .Select(m => new CapsuleMailListResponseDto
                {
                    Id = m.Id,
                    Title = m.Title,
                    SendTime = m.SendTime,
                    Status = m.Status
                })
                .ToListAsync();

            var pagedResponse = new PagedResponse<CapsuleMailListResponseDto>
            {
                List = mails,
                Total = totalCount,
                Page = queryDto.PageNum,
                PageSize = queryDto.PageSize
            };

            return new ApiResponse<PagedResponse<CapsuleMailListResponseDto>>(200, "查询成功", 0, pagedResponse);
        }
        catch (Exception ex)
        {
            return new ApiResponse<PagedResponse<CapsuleMailListResponseDto>>(500, $"查询失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// Returns the full capsule detail, including Body, Mood and read data, whatever the capsule's
    /// status. Locked capsules are not hidden here.
    /// </summary>
    public async Task<ApiResponse<CapsuleMailDetailResponseDto>> GetCapsuleMailByIdAsync(int userId, int mailId)
    {
        try
        {
            var capsuleMail = await _context.CapsuleMails
                .Where(m => m.Id == mailId && m.UserId == userId && m.IsDeleted == 0)
                .Select(m => new CapsuleMailDetailResponseDto
                {
                    Id = m.Id,
                    Title = m.Title,
                    Body = m.Body,
                    Mood = m.Mood,
                    SaveTime = m.SaveTime,
                    UnlockTime = m.UnlockTime,
                    SendTime = m.SendTime,
                    IsRead = m.IsRead == 1,
                    Status = m.Status,
                    ReadTime = m.ReadTime,
                    CreatedAt = m.CreatedAt,
                    UpdatedAt = m.UpdatedAt
                })
                .FirstOrDefaultAsync();

            if (capsuleMail == null)
            {
                return new ApiResponse<CapsuleMailDetailResponseDto>(404, "邮件不存在", 404);
            }

            return new ApiResponse<CapsuleMailDetailResponseDto>(200, "查询成功", 0, capsuleMail);
        }
        catch (Exception ex)
        {
            return new ApiResponse<CapsuleMailDetailResponseDto>(500, $"查询失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// Edits a capsule only while it is Locked. Title, Body, Mood and UnlockTime follow the same
    /// supply-or-keep rules as UpdateMailAsync, and SendTime cannot be changed here.
    /// </summary>
    public async Task<ApiResponse<CapsuleMailDetailResponseDto>> UpdateCapsuleMailAsync(int userId, int mailId, UpdateCapsuleMailDto updateDto)
    {
        try
        {
            var capsuleMail = await _context.CapsuleMails
                .Where(m => m.Id == mailId && m.UserId == userId && m.IsDeleted == 0)
                .FirstOrDefaultAsync();

            if (capsuleMail == null)
            {
                return new ApiResponse<CapsuleMailDetailResponseDto>(404, "胶囊邮件不存在", 404);
            }

            // 只能修改未解封的胶囊邮件
            if (capsuleMail.Status != CapsuleMailStatus.Locked)
            {
                return new ApiResponse<CapsuleMailDetailResponseDto>(400, "只能修改未解封的胶囊邮件", 400);
            }

            // 更新字段
            if (!string.IsNullOrWhiteSpace(updateDto.Title))
            {
                // A whitespace-only title is ignored, so the title cannot be cleared.
                capsuleMail.Title = updateDto.Title;
            }

            if (updateDto.Body != null)
            {
                capsuleMail.Body = updateDto.Body;
            }

            if (updateDto.Mood.HasValue)
            {
                capsuleMail.Mood = updateDto.Mood.Value;
            }

            if (updateDto.UnlockTime.HasValue)
            {
                // UnlockTime is separate from SendTime. Changing it leaves the SendTime set by
                // SaveToCapsuleAsync untouched.
                capsuleMail.UnlockTime = updateDto.UnlockTime.Value;
            }

            capsuleMail.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();

            var responseDto = new CapsuleMailDetailResponseDto
            {
                Id = capsuleMail.Id,
                Title = capsuleMail.Title,
                Body = capsuleMail.Body,
                Mood = capsuleMail.Mood,
                SaveTime = capsuleMail.SaveTime,
                UnlockTime = capsuleMail.UnlockTime,
                SendTime = capsuleMail.SendTime,
                IsRead = capsuleMail.IsRead == 1,
                Status = capsuleMail.Status,
                ReadTime = capsuleMail.ReadTime,
                CreatedAt = capsuleMail.CreatedAt,
                UpdatedAt = capsuleMail.UpdatedAt
            };

            return new ApiResponse<CapsuleMailDetailResponseDto>(200, "更新成功", 0, responseDto);
        }
        catch (Exception ex)
        {
            return new ApiResponse<CapsuleMailDetailResponseDto>(500, $"更新失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// Revoking a capsule is a soft delete allowed only while the capsule is Locked.
    /// DeleteMailAsync, by contrast, soft-deletes sent mail in any status.
    /// </summary>
    public async Task<ApiResponse<bool>> RevokeCapsuleMailAsync(int userId, int mailId)
    {
        try
        {
            var capsuleMail = await _context.CapsuleMails
                .Where(m => m.Id == mailId && m.UserId == userId && m.IsDeleted == 0)
                .FirstOrDefaultAsync();

            if (capsuleMail == null)
            {
                return new ApiResponse<bool>(404, "胶囊邮件不存在", 404);
            }

            // 只能撤回未解封的胶囊邮件
            if (capsuleMail.Status != CapsuleMailStatus.Locked)
            {
                return new ApiResponse<bool>(400, "只能撤回未解封的胶囊邮件", 400);
            }

            // 软删除
            capsuleMail.IsDeleted = 1;
            capsuleMail.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();

            return new ApiResponse<bool>(200, "撤回成功", 0, true);
        }
        catch (Exception ex)
        {
            return new ApiResponse<bool>(500, $"撤回失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// Schedules a draft by replacing SendTime with the DTO value and setting the status to Pending
    /// in one save. Afterwards UpdateMailAsync and a second SendToFutureAsync both return 400,
    /// while RevokeMailAsync is still allowed.
    /// </summary>
    public async Task<ApiResponse<SendToFutureResponseDto>> SendToFutureAsync(int userId, SendToFutureDto sendToFutureDto)
    {
        try
        {
            // DraftId in the DTO is the sent-mail id. A soft-deleted draft or one owned by another
            // user reports 404.
            var sentMail = await _context.SentMails
                .Where(m => m.Id == sendToFutureDto.DraftId && m.UserId == userId && m.IsDeleted == 0)
                .FirstOrDefaultAsync();

            if (sentMail == null)
            {
                return new ApiResponse<SendToFutureResponseDto>(404, "邮件不存在", 404);
            }

            // 只能发送草稿状态的邮件
            if (sentMail.Status != SentMailStatus.Draft)
            {
                return new ApiResponse<SendToFutureResponseDto>(400, "只能发送草稿状态的邮件", 400);
            }

            // These three assignments are saved together by one SaveChangesAsync, so a failed save
            // leaves the stored SendTime and Status as they were.
            sentMail.SendTime = sendToFutureDto.SendTime;
            sentMail.Status = SentMailStatus.Pending;
            sentMail.UpdatedAt = DateTime.UtcNow;

            await _context.SaveChangesAsync();

            var response = new SendToFutureResponseDto
            {
                MailId = sentMail.Id,
                SendTime = sentMail.SendTime,
                Status = sentMail.Status
            };

            return new ApiResponse<SendToFutureResponseDto>(200, "发送成功", 0, response);
        }
        catch (Exception ex)
        {
            return new ApiResponse<SendToFutureResponseDto>(500, $"发送失败: {ex.Message}", 500);
        }
    }
}
