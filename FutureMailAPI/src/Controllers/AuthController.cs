/*
 * Routes account actions to two services: registration, login and logout go to the auth service,
 * while token issue, refresh, revocation and user lookup go to the OAuth service. Every action
 * forwards its input and passes the service result to Success. Five actions carry AllowAnonymous,
 * while logout and userinfo read the caller's numeric id from the claims through GetCurrentUserId.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;

namespace FutureMailAPI.Controllers
{
    [ApiController]
    [Route("api/v1/auth")]
    public class AuthController : BaseController
    {
        private readonly IAuthService _authService;
        private readonly IOAuthService _oauthService;

        public AuthController(IAuthService authService, IOAuthService oauthService, ILogger<AuthController> logger) 
            : base()
        {
            _authService = authService;
            _oauthService = oauthService;
        }

        /// <summary>
        /// 用户注册
        /// </summary>
        [HttpPost("register")]
        [AllowAnonymous]
        public async Task<IActionResult> Register([FromBody] UserRegisterDto registerDto)
        {
            var result = await _authService.RegisterAsync(registerDto);
            return Success(result);
        }

        /// <summary>
        /// 用户登录
        /// </summary>
        [HttpPost("login")]
        [AllowAnonymous]
        public async Task<IActionResult> Login([FromBody] UserLoginDto loginDto)
        {
            var result = await _authService.LoginAsync(loginDto);
            return Success(result);
        }

        /// <summary>
        /// 用户登出
        /// </summary>
        [HttpPost("logout")]
        public async Task<IActionResult> Logout()
        {
            // GetCurrentUserId yields 0 when the name-identifier claim is absent or not an
            // integer, and that 0 is passed to LogoutAsync unchecked.
            var userId = GetCurrentUserId();
            var result = await _authService.LogoutAsync(userId);
            return Success(result);
        }

        /// <summary>
        /// OAuth 2.0 令牌获取（支持 password 和 client_credentials）
        /// </summary>
        [HttpPost("token")]
        [AllowAnonymous]
        public async Task<IActionResult> GetToken([FromBody] OAuthLoginRequestDto request)
        {
            var result = await _oauthService.LoginAsync(request);
            return Success(result);
        }

        /// <summary>
        /// OAuth 2.0 刷新令牌
        /// </summary>
        [HttpPost("refresh")]
        [AllowAnonymous]
        public async Task<IActionResult> RefreshToken([FromBody] OAuthRefreshTokenRequestDto request)
        {
            var result = await _oauthService.RefreshTokenAsync(request);
            return Success(result);
        }

        /// <summary>
        /// OAuth 2.0 撤销令牌
        /// </summary>
        [HttpPost("revoke")]
        [AllowAnonymous]
        public async Task<IActionResult> RevokeToken([FromBody] string accessToken)
        {
            // Because the body binds to a plain string, the client must send a quoted JSON string
            // literal rather than an object holding the token.
            var result = await _oauthService.RevokeTokenAsync(accessToken);
            return Success(result);
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        [HttpGet("userinfo")]
        public async Task<IActionResult> GetUserInfo()
        {
            var userId = GetCurrentUserId();
            
            // The user stays null unless the claim gives a positive id, so a caller with no usable
            // id gets Success(null) rather than a not-found response.
            UserResponseDto? user = null;
            if (userId > 0)
            {
                user = await _oauthService.GetUserByIdAsync(userId);
            }
            
            return Success(user);
        }
    }
}
