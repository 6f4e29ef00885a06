/*
 * Issues and revokes login sessions. LoginAsync finds the user through IUserService and reloads
 * the entity from the DbContext to reach the stored hash and salt, then checks the password. It
 * then writes the login time and a new refresh token in one SaveChangesAsync call. RegisterAsync
 * rejects a username or email that is already taken, creates the user, and then calls LoginAsync
 * with the submitted password, so a new account gets the same token response as a login.
 * LogoutAsync clears the stored refresh token, and access tokens are HMAC-SHA256 JWTs built from
 * the "Jwt" configuration section.
 */
using FutureMailAPI.Data;
using FutureMailAPI.DTOs;
using FutureMailAPI.Helpers;
using FutureMailAPI.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace FutureMailAPI.Services
{
    public class AuthService : IAuthService
    {
        private readonly IUserService _userService;
        private readonly IPasswordHelper _passwordHelper;
        /// <summary>
        /// Used directly for the entity columns that LoginAsync and LogoutAsync read and write:
        /// password hash, salt, last-login time and refresh token with its expiry.
        /// </summary>
        private readonly FutureMailDbContext _context;
        private readonly IConfiguration _configuration;

        public AuthService(IUserService userService, IPasswordHelper passwordHelper, FutureMailDbContext context, IConfiguration configuration)
        {
            _userService = userService;
            _passwordHelper = passwordHelper;
            _context = context;
            _configuration = configuration;
        }

        /// <summary>
        /// An unknown user and a wrong password both return the same message. Only a user that the
        /// service returns but the Users table lacks gets the separate "user not found" error.
        /// </summary>
        public async Task<ApiResponse<AuthResponseDto>> LoginAsync(UserLoginDto loginDto)
        {
            var userResult = await _userService.GetUserByUsernameOrEmailAsync(loginDto.UsernameOrEmail);
            
            if (!userResult.Success || userResult.Data == null)
            {
                return ApiResponse<AuthResponseDto>.ErrorResult("用户名或密码错误");
            }

            var userDto = userResult.Data;

            // 获取完整的用户信息（包括密码哈希）
            var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userDto.Id);
            if (user == null)
            {
                return ApiResponse<AuthResponseDto>.ErrorResult("用户不存在");
            }

            // 验证密码
            if (!_passwordHelper.VerifyPassword(loginDto.Password, user.PasswordHash, user.Salt))
            {
                return ApiResponse<AuthResponseDto>.ErrorResult("用户名或密码错误");
            }

            // 更新最后登录时间
            userDto.LastLoginAt = DateTime.UtcNow;
            // Copying the DTO's value makes the returned time and the stored time identical,
            // rather than two separate UtcNow readings.
            user.LastLoginAt = userDto.LastLoginAt;
            
            // 生成JWT token
            var token = GenerateJwtToken(user);
            var refreshToken = GenerateRefreshToken();

            // 保存refresh token到数据库
            user.RefreshToken = refreshToken;
            // Each login overwrites the previous token and expiry, so a user has at most one
            // stored refresh token.
            user.RefreshTokenExpiryTime = DateTime.UtcNow.AddDays(7);
            // One save persists LastLoginAt, RefreshToken and RefreshTokenExpiryTime together;
            // nothing is written if the password check failed earlier.
            await _context.SaveChangesAsync();

            // ExpiresIn is in seconds, and 3600 matches the one-hour Expires set in
            // GenerateJwtToken, so the two must change together.
            var authResponse = new AuthResponseDto
            {
                User = userDto,
                Token = token,
                RefreshToken = refreshToken,
                ExpiresIn = 3600 // 1小时
            };

            return ApiResponse<AuthResponseDto>.SuccessResult(authResponse, "登录成功");
        }

        /// <summary>
        /// A lookup that returns Success false counts as "not taken", so registration goes on. The
        /// error message from CreateUserAsync is passed through, and the generic text is used only
        /// when it is null.
        /// </summary>
        public async Task<ApiResponse<AuthResponseDto>> RegisterAsync(UserRegisterDto registerDto)
        {
            // 检查用户名是否已存在
            var existingUserResult = await _userService.GetUserByUsernameAsync(registerDto.Username);
            if (existingUserResult.Success && existingUserResult.Data != null)
            {
                return ApiResponse<AuthResponseDto>.ErrorResult("用户名已存在");
            }

            // 检查邮箱是否已存在
            var existingEmailResult = await _userService.GetUserByEmailAsync(registerDto.Email);
            if (existingEmailResult.Success && existingEmailResult.Data != null)
            {
                return ApiResponse<AuthResponseDto>.ErrorResult("邮箱已被注册");
            }

            // 创建用户
            var createUserResult = await _userService.CreateUserAsync(registerDto);
            if (!createUserResult.Success)
            {
                return ApiResponse<AuthResponseDto>.ErrorResult(createUserResult.Message ?? "注册失败");
            }

            // 自动登录
            var loginDto = new UserLoginDto
            {
                UsernameOrEmail = registerDto.Username,
                Password = registerDto.Password
            };

            // The login uses the username and the plaintext password just submitted. It succeeds
            // only if CreateUserAsync stored a hash and salt that VerifyPassword accepts;
            // otherwise the caller gets a login error even though the account was created.
            return await LoginAsync(loginDto);
        }

        /// <summary>
        /// FindAsync looks the user up by primary key. Setting both refresh fields to null leaves
        /// no stored token for this user.
        /// </summary>
        public async Task<ApiResponse<bool>> LogoutAsync(int userId)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null)
            {
                return ApiResponse<bool>.ErrorResult("用户不存在");
            }

            // 清除刷新令牌
            user.RefreshToken = null;
            user.RefreshTokenExpiryTime = null;
            await _context.SaveChangesAsync();

            return ApiResponse<bool>.SuccessResult(true, "登出成功");
        }

        private string GenerateJwtToken(User user)
        {
            var jwtSettings = _configuration.GetSection("Jwt");
            // A missing Jwt:Key throws InvalidOperationException rather than returning an error
            // response. Encoding.ASCII turns every non-ASCII character of the key into '?' before
            // it is used as HMAC key bytes.
            var key = Encoding.ASCII.GetBytes(jwtSettings["Key"] ?? throw new InvalidOperationException("JWT密钥未配置"));
            
            // The claims carry the user id, username and email. Issuer and Audience are null when
            // those settings are absent.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[]
                {
                    new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
                    new Claim(ClaimTypes.Name, user.Username),
                    new Claim(ClaimTypes.Email, user.Email)
                }),
                Expires = DateTime.UtcNow.AddHours(1),
                Issuer = jwtSettings["Issuer"],
                Audience = jwtSettings["Audience"],
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature)
            };

            var tokenHandler = new JwtSecurityTokenHandler();
            var token = tokenHandler.CreateToken(tokenDescriptor);
            return tokenHandler.WriteToken(token);
        }

        /// <summary>
        /// Fills 32 bytes from the cryptographic RNG. Base64 encoding turns them into a
        /// 44-character string: 11 groups of four characters, the last ending in one '='.
        /// </summary>
        private string GenerateRefreshToken()
        {
            var randomNumber = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomNumber);
                return Convert.ToBase64String(randomNumber);
            }
        }
    }
}
