using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using FutureMailAPI.Data;
using FutureMailAPI.DTOs;
using FutureMailAPI.Helpers;

namespace FutureMailAPI.Services;

/// <summary>
/// Construction, token generation and the user lookup of OAuthService; login, refresh, revoke
/// and the token lookup stand in OAuthService.Tokens.cs.
/// </summary>
public partial class OAuthService
{
    private readonly FutureMailDbContext _context;
    private readonly IPasswordHelper _passwordHelper;
    private readonly IConfiguration _configuration;

    public OAuthService(FutureMailDbContext context, IPasswordHelper passwordHelper, IConfiguration configuration)
    {
        _context = context;
        _passwordHelper = passwordHelper;
        _configuration = configuration;
    }

    /// <summary>
    /// A JWT signed with the Jwt settings, with token_type "oauth" and the user's id, valid for
    /// 24 hours; its jti makes every token unique.
    /// </summary>
    private string GenerateToken(int userId)
    {
        var jwtSettings = _configuration.GetSection("Jwt");
        var key = Encoding.ASCII.GetBytes(jwtSettings["Key"] ?? throw new InvalidOperationException("JWT密钥未配置"));

        var tokenDescriptor = new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.NameIdentifier, userId.ToString()),
                new Claim("token_type", "oauth"),
                new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("N"))
            }),
            Expires = DateTime.UtcNow.AddHours(24),
            Issuer = jwtSettings["Issuer"],
            Audience = jwtSettings["Audience"],
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature)
        };

        var tokenHandler = new JwtSecurityTokenHandler();
        return tokenHandler.WriteToken(tokenHandler.CreateToken(tokenDescriptor));
    }

    /// <summary>
    /// 获取用户信息（不含密码哈希、盐和刷新令牌）
    /// </summary>
    public async Task<UserResponseDto?> GetUserByIdAsync(int userId)
    {
        var user = await _context.Users.FindAsync(userId);
        return user == null ? null : UserService.MapToUserResponseDto(user);
    }
}
