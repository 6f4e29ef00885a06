/*
 * Issues, rotates, revokes and looks up the token pairs stored in OAuthTokens, using GenerateToken
 * and the context and password helper set up in OAuthService.cs. Login rejects a disabled account
 * before checking the salted hash, then saves a new row whose access and refresh tokens share one
 * local-time ExpiresAt 24 hours ahead. Refresh overwrites both tokens and that expiry in place.
 * Revoke only pulls ExpiresAt back to now, and GetTokenAsync returns a row without checking it.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using FutureMailAPI.Data;
using FutureMailAPI.DTOs;
using FutureMailAPI.Models;

namespace FutureMailAPI.Services;

public partial class OAuthService : IOAuthService
{
    /// <summary>
    /// 账号密码登录
    /// </summary>
    /// <param name="request">登录请求</param>
    /// <returns>登录响应</returns>
    public async Task<ApiResponse<OAuthTokenResponseDto>> LoginAsync(OAuthLoginRequestDto request)
    {
        // Finds a live user by name, mail or phone depending on LoginType. An unknown LoginType
        // is refused.
        try
        {
            // 根据登录类型构建查询条件
            var query = _context.Users.AsQueryable();
            
            switch (request.LoginType)
            {
                // request.Username carries the identifier for all three login types. Every branch
                // also requires IsDeleted == 0, so a soft-deleted account reads as unknown.
                case LoginType.Username:
                    query = query.Where(u => u.Username == request.Username && u.IsDeleted == 0);
                    break;
                case LoginType.Email:
                    query = query.Where(u => u.Email == request.Username && u.IsDeleted == 0);
                    break;
                case LoginType.Phone:
                    query = query.Where(u => u.Phone == request.Username && u.IsDeleted == 0);
                    break;
                default:
                    return new ApiResponse<OAuthTokenResponseDto>(400, "不支持的登录类型", 400);
            }

            // 查询用户
            var user = await query.FirstOrDefaultAsync();
            if (user == null)
            {
                return new ApiResponse<OAuthTokenResponseDto>(401, "账号不存在", 401);
            }

            // 检查账户状态
            if (user.Status == UserStatus.Disabled)
            {
                // The disabled check runs before the password check, so a disabled account gets
                // 403 even when the password is wrong.
                return new ApiResponse<OAuthTokenResponseDto>(403, "账户已被禁用", 403);
            }

            // 密码哈希（用该用户的盐）
            var passwordHash = _passwordHelper.HashPassword(request.Password, user.Salt);

            // 验证密码
            if (user.PasswordHash != passwordHash)
            {
                // The stored hash is compared as a plain string against the hash just computed
                // from request.Password and the user's own salt.
                return new ApiResponse<OAuthTokenResponseDto>(401, "密码错误", 401);
            }

            // 生成token
            var accessToken = GenerateToken(user.Id);
            // Both tokens are built the same way; the jti claim in GenerateToken keeps them
            // different from each other.
            var refreshToken = GenerateToken(user.Id);
            // This stored expiry uses local DateTime.Now and covers both tokens. The JWT's own exp
            // claim is set from UtcNow inside GenerateToken.
            var expiresAt = DateTime.Now.AddHours(24);

            // 保存token到数据库
            var token = new OAuthToken
            {
                UserId = user.Id,
                AccessToken = accessToken,
                RefreshToken = refreshToken,
                ExpiresAt = expiresAt,
                CreatedAt = DateTime.Now,
                LastUsedAt = DateTime.Now
            };

            // Each login adds a new row and keeps earlier ones, so one user can hold several pairs
            // at once.
            _context.OAuthTokens.Add(token);
            await _context.SaveChangesAsync();

            // 构建响应
            var response = new OAuthTokenResponseDto
            {
                AccessToken = accessToken,
                RefreshToken = refreshToken,
                ExpiresAt = expiresAt
            };

            return new ApiResponse<OAuthTokenResponseDto>(200, "登录成功", 0, response);
        }
        catch (Exception ex)
        {
            // Exceptions, including the InvalidOperationException GenerateToken throws when
            // Jwt:Key is missing, become 500 responses.
            return new ApiResponse<OAuthTokenResponseDto>(500, $"登录失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// 刷新访问令牌
    /// </summary>
    /// <param name="request">刷新令牌请求</param>
    /// <returns>刷新令牌响应</returns>
    public async Task<ApiResponse<OAuthTokenResponseDto>> RefreshTokenAsync(OAuthRefreshTokenRequestDto request)
    {
        try
        {
            // 查询refresh token
            var tokenRecord = await _context.OAuthTokens
                .FirstOrDefaultAsync(t => t.RefreshToken == request.RefreshToken);

            if (tokenRecord == null)
            {
                return new ApiResponse<OAuthTokenResponseDto>(401, "无效的刷新令牌", 401);
            }

            // 检查token是否过期
            if (tokenRecord.ExpiresAt < DateTime.Now)
            {
                // A revoked pair fails here, because revoking set its ExpiresAt to a moment that
                // has since passed.
                return new ApiResponse<OAuthTokenResponseDto>(401, "刷新令牌已过期", 401);
            }

            // 生成新的access token
            var newAccessToken = GenerateToken(tokenRecord.UserId);
            var newRefreshToken = GenerateToken(tokenRecord.UserId);
            var newExpiresAt = DateTime.Now.AddHours(24);

            // 更新token记录
            tokenRecord.AccessToken = newAccessToken;
            // Rotating in place means the old refresh token no longer matches any row, so each
            // refresh token works only once.
            tokenRecord.RefreshToken = newRefreshToken;
            // For example, a pair created at 08:00 and refreshed at 20:00 now expires at 20:00 the
            // next day.
            tokenRecord.ExpiresAt = newExpiresAt;
            tokenRecord.LastUsedAt = DateTime.Now;

            await _context.SaveChangesAsync();

            // 构建响应
            var response = new OAuthTokenResponseDto
            {
                AccessToken = newAccessToken,
                RefreshToken = newRefreshToken,
                ExpiresAt = newExpiresAt
            };

            return new ApiResponse<OAuthTokenResponseDto>(200, "刷新成功", 0, response);
        }
        catch (Exception ex)
        {
            return new ApiResponse<OAuthTokenResponseDto>(500, $"刷新令牌失败: {ex.Message}", 500);
        }
    }

    /// <summary>
    /// 撤销令牌
    /// </summary>
    /// <param name="accessToken">访问令牌</param>
    /// <returns>撤销结果</returns>
    public async Task<bool> RevokeTokenAsync(string accessToken)
    {
        // The lookup matches access tokens only, so a refresh token passed here matches no row and
        // the method returns false.
        var token = await _context.OAuthTokens
            .FirstOrDefaultAsync(t => t.AccessToken == accessToken);

        // Revoking sets expiry to now rather than deleting the row; an unknown token returns
        // false, and an exception is thrown on to the caller.
        if (token != null)
        {
            // 将token标记为已撤销（设置过期时间为当前时间）
            token.ExpiresAt = DateTime.Now;
            await _context.SaveChangesAsync();
            return true;
        }

        return false;
    }

    /// <summary>
    /// 获取令牌信息
    /// </summary>
    /// <param name="accessToken">访问令牌</param>
    /// <returns>令牌信息</returns>
    public async Task<OAuthToken?> GetTokenAsync(string accessToken)
    {
        // The row is returned even after its ExpiresAt has passed; any expiry check is left to the
        // caller.
        return await _context.OAuthTokens
            .FirstOrDefaultAsync(t => t.AccessToken == accessToken);
    }
}
