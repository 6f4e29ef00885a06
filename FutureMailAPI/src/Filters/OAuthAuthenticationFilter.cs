/*
 * Guards MVC actions with a bearer JWT. Endpoints marked AllowAnonymous pass straight through, and
 * every other request must carry an "Authorization: Bearer" header whose token validates against
 * the Jwt configuration section. After the signature and lifetime checks, a token whose token_type
 * claim is "oauth" is also looked up through the OAuth service. Any other token must name an
 * existing user id in the database. On success the validated principal replaces HttpContext.User
 * before the action runs; on any failure a 401 with a message is set and the action is skipped.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using FutureMailAPI.Services;
using FutureMailAPI.Data;

namespace FutureMailAPI.Filters
{
    /// <summary>
    /// OAuth认证过滤器
    /// </summary>
    public class OAuthAuthenticationFilter : IAsyncActionFilter
    {
        /// <summary>
        /// Injected dependencies; the database context is used only to confirm that a non-OAuth
        /// token's user still exists.
        /// </summary>
        private readonly IOAuthService _oauthService;
        private readonly ILogger<OAuthAuthenticationFilter> _logger;
        private readonly IConfiguration _configuration;
        private readonly FutureMailDbContext _context;

        public OAuthAuthenticationFilter(
            IOAuthService oauthService,
            ILogger<OAuthAuthenticationFilter> logger,
            IConfiguration configuration,
            FutureMailDbContext context)
        {
            _oauthService = oauthService;
            _logger = logger;
            _configuration = configuration;
            _context = context;
        }

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            // 检查是否允许匿名访问
            var endpoint = context.HttpContext.GetEndpoint();
            // Anonymous endpoints skip all header and token checks, so HttpContext.User is left as
            // earlier middleware set it.
            if (endpoint?.Metadata?.GetMetadata<AllowAnonymousAttribute>() != null)
            {
                await next();
                return;
            }

            // 提取Authorization头
            var authHeader = context.HttpContext.Request.Headers.Authorization.FirstOrDefault();
            // The prefix match is case-sensitive and needs the single space, so a header of
            // "bearer abc" is refused here as a missing token.
            if (string.IsNullOrEmpty(authHeader) || !authHeader.StartsWith("Bearer "))
            {
                context.Result = new UnauthorizedObjectResult(new { message = "缺少授权令牌" });
                // Setting Result without calling next short-circuits the pipeline, so the action
                // never runs.
                return;
            }

            // Example: "Bearer  abc " becomes "abc" after removing the seven-character prefix and
            // trimming.
            var token = authHeader.Substring("Bearer ".Length).Trim();
            _logger.LogInformation("正在验证令牌: {Token}", token[..Math.Min(50, token.Length)] + "...");

            try
            {
                // 首先检查是否是OAuth令牌
                var jwtHandler = new JwtSecurityTokenHandler();
                var validationParameters = CreateValidationParameters(_configuration);

                // Throws on a bad signature, issuer or audience, or on an expired token; the catch
                // blocks below turn those exceptions into 401 responses.
                var principal = jwtHandler.ValidateToken(token, validationParameters, out var validatedToken);

                // 检查是否是OAuth令牌
                var tokenType = principal.FindFirst("token_type")?.Value;
                _logger.LogInformation("令牌类型: {TokenType}", tokenType ?? "普通用户令牌");

                // App tokens must also still be on record with the OAuth service and not past the
                // record's ExpiresAt (revoking sets it to now). A valid signature alone is not
                // enough.
                if (tokenType == "oauth")
                {
                    // 验证OAuth令牌是否仍然有效
                    var oauthToken = await _oauthService.GetTokenAsync(token);
                    if (oauthToken == null || oauthToken.ExpiresAt <= DateTime.Now)
                    {
                        _logger.LogWarning("OAuth令牌不存在或已过期");
                        context.Result = new UnauthorizedObjectResult(new { message = "OAuth令牌不存在或已过期" });
                        return;
                    }
                }
                else
                {
                    // 验证普通用户令牌，查询数据库确认用户存在
                    var userIdClaim = principal.FindFirst(ClaimTypes.NameIdentifier)?.Value;
                    _logger.LogInformation("用户ID: {UserId}", userIdClaim);

                    // A missing claim or a non-integer value such as "abc" is rejected before any
                    // database query is made.
                    if (string.IsNullOrEmpty(userIdClaim) || !int.TryParse(userIdClaim, out var userId))
                    {
                        _logger.LogWarning("令牌中未包含有效的用户ID");
                        context.Result = new UnauthorizedObjectResult(new { message = "令牌无效" });
                        return;
                    }

                    var user = await _context.Users.FindAsync(userId);
                    if (user == null)
                    {
                        _logger.LogWarning("用户ID {UserId} 不存在", userId);
                        context.Result = new UnauthorizedObjectResult(new { message = "用户不存在" });
                        return;
                    }
                    _logger.LogInformation("用户验证成功: {UserId}", userId);
                }

                // 将认证信息添加到HttpContext
                context.HttpContext.User = principal;

                // Runs the action only after every check has passed and the principal is attached.
                await next();
            }
            catch (SecurityTokenExpiredException)
            {
                // Catch order matters: the expired and bad-signature exceptions derive from
                // SecurityTokenException, so they must come before its handler to get their own
                // messages.
                _logger.LogWarning("令牌已过期");
                context.Result = new UnauthorizedObjectResult(new { message = "令牌已过期" });
            }
            catch (SecurityTokenInvalidSignatureException)
            {
                _logger.LogWarning("令牌签名无效");
                context.Result = new UnauthorizedObjectResult(new { message = "令牌签名无效" });
            }
            catch (SecurityTokenException ex)
            {
                _logger.LogWarning(ex, "令牌验证失败");
                context.Result = new UnauthorizedObjectResult(new { message = "令牌验证失败" });
            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing Jwt:Key raised by
                // CreateValidationParameters or a database error, also ends in a 401 rather than a
                // server error.
                _logger.LogError(ex, "OAuth认证时发生错误");
                context.Result = new UnauthorizedObjectResult(new { message = "令牌验证失败" });
            }
        }

        /// <summary>
        /// The issuer, audience, key and expiry must all match configuration. ClockSkew is
        /// zero, so a token is refused the instant it expires, with no default grace
        /// period. The JwtBearer scheme in Program.cs takes the same settings.
        /// </summary>
        public static TokenValidationParameters CreateValidationParameters(IConfiguration configuration)
        {
            var jwtSettings = configuration.GetSection("Jwt");
            // The same key both signs and verifies, so whatever issues tokens must use this exact
            // Jwt:Key string, encoded as ASCII.
            var key = Encoding.ASCII.GetBytes(jwtSettings["Key"] ?? throw new InvalidOperationException("JWT密钥未配置"));

            return new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(key),
                ValidateIssuer = true,
                ValidIssuer = jwtSettings["Issuer"],
                ValidateAudience = true,
                ValidAudience = jwtSettings["Audience"],
                ValidateLifetime = true,
                ClockSkew = TimeSpan.Zero
            };
        }
    }
}
