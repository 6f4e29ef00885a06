/*
 * Declares the asynchronous time capsule operations. A user can create, fetch, page, update,
 * restyle and delete their own capsules, and public capsules can be listed and claimed. Single
 * capsules come back as TimeCapsuleResponseDto inside ApiResponse, and lists as a PagedResponse of
 * them.
 */
using FutureMailAPI.DTOs;

namespace FutureMailAPI.Services;

public interface ITimeCapsuleService
{
    // Time Capsule operations
    Task<ApiResponse<TimeCapsuleResponseDto>> CreateTimeCapsuleAsync(int userId, TimeCapsuleCreateDto createDto);
    Task<ApiResponse<TimeCapsuleResponseDto>> GetTimeCapsuleByIdAsync(int userId, int capsuleId);
    Task<ApiResponse<PagedResponse<TimeCapsuleResponseDto>>> GetTimeCapsulesAsync(int userId, TimeCapsuleListQueryDto queryDto);
    Task<ApiResponse<TimeCapsuleResponseDto>> UpdateTimeCapsuleAsync(int userId, int capsuleId, TimeCapsuleUpdateDto updateDto);
    Task<ApiResponse<bool>> DeleteTimeCapsuleAsync(int userId, int capsuleId);
    /// <summary>
    /// This is the only member with no user id; it takes just the query. Claiming then ties one
    /// public capsule to userId.
    /// </summary>
    Task<ApiResponse<PagedResponse<TimeCapsuleResponseDto>>> GetPublicTimeCapsulesAsync(TimeCapsuleListQueryDto queryDto);
    Task<ApiResponse<TimeCapsuleResponseDto>> ClaimPublicCapsuleAsync(int userId, int capsuleId);
    Task<ApiResponse<TimeCapsuleViewResponseDto>> GetTimeCapsuleViewAsync(int userId);
    Task<ApiResponse<TimeCapsuleResponseDto>> UpdateTimeCapsuleStyleAsync(int userId, int capsuleId, TimeCapsuleStyleUpdateDto updateDto);
}
