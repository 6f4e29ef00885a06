using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using FutureMailAPI.DTOs;
using FutureMailAPI.Models;
using FutureMailAPI.Helpers;

namespace FutureMailAPI.Services
{
    /// <summary>
    /// 认证服务接口
    /// </summary>
    public interface IAuthService
    {
        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="loginDto">登录数据</param>
        /// <returns>认证响应</returns>
        Task<ApiResponse<AuthResponseDto>> LoginAsync(UserLoginDto loginDto);

        /// <summary>
        /// 用户注册
        /// </summary>
        /// <param name="registerDto">注册数据</param>
        /// <returns>认证响应</returns>
        Task<ApiResponse<AuthResponseDto>> RegisterAsync(UserRegisterDto registerDto);

        /// <summary>
        /// 用户登出：清除刷新令牌
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <returns>登出结果</returns>
        Task<ApiResponse<bool>> LogoutAsync(int userId);
    }
}
