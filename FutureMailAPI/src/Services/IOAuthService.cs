using FutureMailAPI.DTOs;
using FutureMailAPI.Models;

namespace FutureMailAPI.Services;

/// <summary>
/// Token-based login, separate from IUserService.LoginAsync, which returns AuthResponseDto instead
/// of an OAuth token.
/// </summary>
public interface IOAuthService
{
    /// <summary>
    /// Đăng nhập và tạo OAuth token
    /// </summary>
    Task<ApiResponse<OAuthTokenResponseDto>> LoginAsync(OAuthLoginRequestDto request);
    
    /// <summary>
    /// Làm mới access token bằng refresh token
    /// </summary>
    Task<ApiResponse<OAuthTokenResponseDto>> RefreshTokenAsync(OAuthRefreshTokenRequestDto request);
    
    /// <summary>
    /// Hủy token (logout)
    /// </summary>
    Task<bool> RevokeTokenAsync(string accessToken);
    
    /// <summary>
    /// Xác thực access token và lấy thông tin user
    /// </summary>
    Task<OAuthToken?> GetTokenAsync(string accessToken);

    /// <summary>
    /// 获取用户信息，用户不存在时为 null
    /// </summary>
    Task<UserResponseDto?> GetUserByIdAsync(int userId);
}
