using System.ComponentModel.DataAnnotations;

namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// OAuth登录请求DTO
    /// </summary>
    public class OAuthLoginRequestDto
    {
        /// <summary>
        /// 客户端ID
        /// </summary>
        [Required(ErrorMessage = "客户端ID是必填项")]
        public string ClientId { get; set; } = string.Empty;

        /// <summary>
        /// 客户端密钥
        /// </summary>
        [Required(ErrorMessage = "客户端密钥是必填项")]
        public string ClientSecret { get; set; } = string.Empty;

        /// <summary>
        /// 用户名或邮箱
        /// </summary>
        [Required(ErrorMessage = "用户名或邮箱是必填项")]
        public string Username { get; set; } = string.Empty;

        /// <summary>
        /// 密码
        /// </summary>
        [Required(ErrorMessage = "密码是必填项")]
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// 授权范围
        /// </summary>
        public string? Scope { get; set; }

        /// <summary>
        /// 登录方式（默认按用户名）
        /// </summary>
        public LoginType LoginType { get; set; } = LoginType.Username;
    }

    /// <summary>
    /// OAuth刷新令牌请求DTO
    /// </summary>
    public class OAuthRefreshTokenRequestDto
    {
        /// <summary>
        /// 刷新令牌
        /// </summary>
        [Required(ErrorMessage = "刷新令牌是必填项")]
        public string RefreshToken { get; set; } = string.Empty;

        /// <summary>
        /// 客户端ID
        /// </summary>
        [Required(ErrorMessage = "客户端ID是必填项")]
        public string ClientId { get; set; } = string.Empty;

        /// <summary>
        /// 客户端密钥
        /// </summary>
        [Required(ErrorMessage = "客户端密钥是必填项")]
        public string ClientSecret { get; set; } = string.Empty;
    }

    /// <summary>
    /// OAuth令牌响应DTO
    /// </summary>
    public class OAuthTokenResponseDto
    {
        public string AccessToken { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        public DateTime ExpiresAt { get; set; }
    }

    /// <summary>
    /// 登录方式：Username 字段按用户名、邮箱或手机号查找
    /// </summary>
    public enum LoginType
    {
        Username = 0,
        Email = 1,
        Phone = 2
    }
}
