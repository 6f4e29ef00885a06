/*
 * Defines the user request and response shapes. The request classes rely on DataAnnotations, so
 * model validation rejects them before use: for example, a 2-character username or a 5-character
 * password fails its StringLength minimum. The response classes carry no attributes and start with
 * empty strings or new objects instead of null. AuthResponseDto nests UserResponseDto, and
 * UserInfoDto is the compact user form that the mail and timeline DTOs in other files embed.
 */
using System.ComponentModel.DataAnnotations;

namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// 用户注册DTO
    /// </summary>
    public class UserRegisterDto
    {
        /// <summary>
        /// 用户名
        /// </summary>
        [Required(ErrorMessage = "用户名是必填项")]
        [StringLength(100, MinimumLength = 3, ErrorMessage = "用户名长度必须在3-100个字符之间")]
        public string Username { get; set; } = string.Empty;

        /// <summary>
        /// 邮箱
        /// </summary>
        [Required(ErrorMessage = "邮箱是必填项")]
        [EmailAddress(ErrorMessage = "请输入有效的邮箱地址")]
        public string Email { get; set; } = string.Empty;

        /// <summary>
        /// 密码
        /// </summary>
        [Required(ErrorMessage = "密码是必填项")]
        [StringLength(100, MinimumLength = 6, ErrorMessage = "密码长度必须在6-100个字符之间")]
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// 昵称
        /// </summary>
        [StringLength(100, ErrorMessage = "昵称长度不能超过100个字符")]
        public string? Nickname { get; set; }
    }

    /// <summary>
    /// 用户登录DTO
    /// </summary>
    public class UserLoginDto
    {
        /// <summary>
        /// 用户名或邮箱
        /// </summary>
        [Required(ErrorMessage = "用户名或邮箱是必填项")]
        public string UsernameOrEmail { get; set; } = string.Empty;

        /// <summary>
        /// 密码
        /// </summary>
        [Required(ErrorMessage = "密码是必填项")]
        public string Password { get; set; } = string.Empty;
    }

    /// <summary>
    /// 用户信息更新DTO
    /// </summary>
    public class UserUpdateDto
    {
        /// <summary>
        /// 昵称
        /// </summary>
        [StringLength(100, ErrorMessage = "昵称长度不能超过100个字符")]
        public string? Nickname { get; set; }

        /// <summary>
        /// 头像URL
        /// </summary>
        [StringLength(500, ErrorMessage = "头像URL长度不能超过500个字符")]
        public string? Avatar { get; set; }
    }

    /// <summary>
    /// 修改密码DTO
    /// </summary>
    public class ChangePasswordDto
    {
        /// <summary>
        /// 当前密码
        /// </summary>
        [Required(ErrorMessage = "当前密码是必填项")]
        public string CurrentPassword { get; set; } = string.Empty;

        /// <summary>
        /// 新密码
        /// </summary>
        [Required(ErrorMessage = "新密码是必填项")]
        [StringLength(100, MinimumLength = 6, ErrorMessage = "密码长度必须在6-100个字符之间")]
        public string NewPassword { get; set; } = string.Empty;
    }

    /// <summary>
    /// 用户资料响应DTO
    /// </summary>
    public class UserProfileResponseDto
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string Username { get; set; } = string.Empty;

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; } = string.Empty;

        /// <summary>
        /// 昵称
        /// </summary>
        public string? Nickname { get; set; }

        /// <summary>
        /// 头像URL
        /// </summary>
        public string? Avatar { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 最后登录时间
        /// </summary>
        public DateTime? LastLoginAt { get; set; }

        /// <summary>
        /// 订阅信息
        /// </summary>
        public SubscriptionResponseDto Subscription { get; set; } = new();
    }

    /// <summary>
    /// 用户响应DTO（不含密码哈希、盐和刷新令牌）
    /// </summary>
    public class UserResponseDto
    {
        /// <summary>
        /// Id, Username and Email are non-nullable, and the two strings default to empty, so an
        /// unfilled instance serializes as Id 0 with empty strings rather than nulls.
        /// </summary>
        public int Id { get; set; }
        public string Username { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string? Nickname { get; set; }
        public string? Avatar { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Unlike CreatedAt, this is nullable, so an unset value serializes as null instead of
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? LastLoginAt { get; set; }
    }

    /// <summary>
    /// 认证响应DTO
    /// </summary>
    public class AuthResponseDto
    {
        /// <summary>
        /// Initialised with new(), so User is never null even if the builder of this response skips
        /// it; an unfilled one carries Id 0 and empty strings.
        /// </summary>
        public UserResponseDto User { get; set; } = new();

        /// <summary>
        /// JWT访问令牌
        /// </summary>
        public string Token { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to empty rather than null, so a response built without one still carries a
        /// RefreshToken key with an empty string.
        /// </summary>
        public string RefreshToken { get; set; } = string.Empty;

        /// <summary>
        /// 有效期（秒）
        /// </summary>
        public int ExpiresIn { get; set; }
    }

    /// <summary>
    /// 用户简要信息DTO
    /// </summary>
    public class UserInfoDto
    {
        /// <summary>
        /// CapsuleMailListResponseDto and CapsuleMailDetailResponseDto embed this as Sender and
        /// Recipient, and TimelineEventDto embeds it as WithUser, each starting from new(). An
        /// unfilled counterpart therefore shows UserId 0 rather than a null object.
        /// </summary>
        public int UserId { get; set; }
        public string Username { get; set; } = string.Empty;
        public string? Avatar { get; set; }
        /// <summary>
        /// Nullable here, unlike UserResponseDto.Email, so an absent address serializes as null.
        /// </summary>
        public string? Email { get; set; }
    }
}
