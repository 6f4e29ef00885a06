/*
 * Declares the mail operations, each taking the acting userId first. They cover creating and
 * reading sent mail, reading and marking received mail, and revoking. They also cover the capsule
 * flow: saving to a capsule, reading or updating capsule mails, revoking them, and sending to the
 * future. Results come wrapped in ApiResponse, and list calls return a PagedResponse driven by
 * MailListQueryDto.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using FutureMailAPI.Data;
using FutureMailAPI.Models;
using FutureMailAPI.DTOs;
using FutureMailAPI.Helpers;

namespace FutureMailAPI.Services;

public interface IMailService
{
    Task<ApiResponse<SentMailResponseDto>> CreateMailAsync(int userId, SentMailCreateDto createDto);
    Task<ApiResponse<SentMailResponseDto>> GetSentMailByIdAsync(int userId, int mailId);
    Task<ApiResponse<PagedResponse<SentMailResponseDto>>> GetSentMailsAsync(int userId, MailListQueryDto queryDto);
    /// <summary>
    /// GetMailByIdAsync and GetMailsAsync have the same parameters and result types as
    /// GetSentMailByIdAsync and GetSentMailsAsync just above.
    /// </summary>
    Task<ApiResponse<SentMailResponseDto>> GetMailByIdAsync(int userId, int mailId);
    Task<ApiResponse<PagedResponse<SentMailResponseDto>>> GetMailsAsync(int userId, MailListQueryDto queryDto);
    Task<ApiResponse<SentMailResponseDto>> UpdateMailAsync(int userId, int mailId, SentMailUpdateDto updateDto);
    Task<ApiResponse<bool>> DeleteMailAsync(int userId, int mailId);
    Task<ApiResponse<PagedResponse<ReceivedMailResponseDto>>> GetReceivedMailsAsync(int userId, MailListQueryDto queryDto);
    Task<ApiResponse<ReceivedMailResponseDto>> GetReceivedMailByIdAsync(int userId, int mailId);
    /// <summary>
    /// MarkReceivedMailAsReadAsync and MarkAsReadAsync take identical parameters, and each returns
    /// ApiResponse&lt;bool&gt;.
    /// </summary>
    Task<ApiResponse<bool>> MarkReceivedMailAsReadAsync(int userId, int mailId);
    Task<ApiResponse<bool>> MarkAsReadAsync(int userId, int mailId);
    Task<ApiResponse<bool>> RevokeMailAsync(int userId, int mailId);
    /// <summary>
    /// SaveToCapsuleAsync and SendToFutureAsync take only a DTO after userId, with no separate
    /// mailId parameter.
    /// </summary>
    Task<ApiResponse<SaveToCapsuleResponseDto>> SaveToCapsuleAsync(int userId, SaveToCapsuleDto saveToCapsuleDto);
    Task<ApiResponse<PagedResponse<CapsuleMailListResponseDto>>> GetCapsuleMailsAsync(int userId, MailListQueryDto queryDto);
    Task<ApiResponse<CapsuleMailDetailResponseDto>> GetCapsuleMailByIdAsync(int userId, int mailId);
    Task<ApiResponse<CapsuleMailDetailResponseDto>> UpdateCapsuleMailAsync(int userId, int mailId, UpdateCapsuleMailDto updateDto);
    Task<ApiResponse<bool>> RevokeCapsuleMailAsync(int userId, int mailId);
    Task<ApiResponse<SendToFutureResponseDto>> SendToFutureAsync(int userId, SendToFutureDto sendToFutureDto);
}
