/*
 * Declares the asynchronous mail operations performed for a user: creating, fetching, paging,
 * updating, deleting and revoking sent mail; reading received mail; keeping mail in a capsule; and
 * sending to the future. Every member takes the acting user's id first and returns its result
 * inside ApiResponse. List members take a MailListQueryDto and return a PagedResponse.
 */
using FutureMailAPI.DTOs;

namespace FutureMailAPI.Services;

public interface IMailService
{
    Task<ApiResponse<SentMailResponseDto>> CreateMailAsync(int userId, SentMailCreateDto createDto);
    Task<ApiResponse<SentMailResponseDto>> GetSentMailByIdAsync(int userId, int mailId);
    Task<ApiResponse<PagedResponse<SentMailResponseDto>>> GetSentMailsAsync(int userId, MailListQueryDto queryDto);
    Task<ApiResponse<SentMailResponseDto>> GetMailByIdAsync(int userId, int mailId);
    Task<ApiResponse<PagedResponse<SentMailResponseDto>>> GetMailsAsync(int userId, MailListQueryDto queryDto);
    Task<ApiResponse<SentMailResponseDto>> UpdateMailAsync(int userId, int mailId, SentMailUpdateDto updateDto);
    /// <summary>
    /// Delete, mark-read and revoke members return only a bool inside ApiResponse, not the mail
    /// they changed.
    /// </summary>
    Task<ApiResponse<bool>> DeleteMailAsync(int userId, int mailId);
    Task<ApiResponse<PagedResponse<ReceivedMailResponseDto>>> GetReceivedMailsAsync(int userId, MailListQueryDto queryDto);
    Task<ApiResponse<ReceivedMailResponseDto>> GetReceivedMailByIdAsync(int userId, int mailId);
    Task<ApiResponse<bool>> MarkReceivedMailAsReadAsync(int userId, int mailId);
    Task<ApiResponse<bool>> MarkAsReadAsync(int userId, int mailId);
    Task<ApiResponse<bool>> RevokeMailAsync(int userId, int mailId);
    /// <summary>
    /// Capsule members have their own DTOs: list and detail results use separate response types.
    /// </summary>
    Task<ApiResponse<SaveToCapsuleResponseDto>> SaveToCapsuleAsync(int userId, SaveToCapsuleDto saveToCapsuleDto);
    Task<ApiResponse<PagedResponse<CapsuleMailListResponseDto>>> GetCapsuleMailsAsync(int userId, MailListQueryDto queryDto);
    Task<ApiResponse<CapsuleMailDetailResponseDto>> GetCapsuleMailByIdAsync(int userId, int mailId);
    Task<ApiResponse<CapsuleMailDetailResponseDto>> UpdateCapsuleMailAsync(int userId, int mailId, UpdateCapsuleMailDto updateDto);
    Task<ApiResponse<bool>> RevokeCapsuleMailAsync(int userId, int mailId);
    Task<ApiResponse<SendToFutureResponseDto>> SendToFutureAsync(int userId, SendToFutureDto sendToFutureDto);
}
