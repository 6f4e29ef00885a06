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
}
