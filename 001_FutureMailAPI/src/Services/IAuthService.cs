/*
 * Declares login and registration. Both return an AuthResponseDto inside ApiResponse, the same
 * wrapper the other service interfaces here use.
 */
using System.Security.Cryptography;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using FutureMailAPI.Data;
using FutureMailAPI.DTOs;
using FutureMailAPI.Models;
using FutureMailAPI.Helpers;

namespace FutureMailAPI.Services;

public interface IAuthService
{
    Task<ApiResponse<AuthResponseDto>> LoginAsync(UserLoginDto loginDto);
    Task<ApiResponse<AuthResponseDto>> RegisterAsync(UserRegisterDto registerDto);
}
