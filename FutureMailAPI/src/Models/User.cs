/*
 * Account row holding identity, profile, password hash and salt, login and refresh-token
 * bookkeeping, capsule-view preferences, and the deleted and disabled markers. The hash and salt
 * are separate Base64 columns that must always be written together; ChangePasswordAsync replaces
 * both at once.
 */
namespace FutureMailAPI.Models
{
    /// <summary>
    /// 用户
    /// </summary>
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string? Phone { get; set; }

        /// <summary>
        /// 与 Salt 一起由 IPasswordHelper.HashPassword(password, salt) 得出
        /// </summary>
        public string PasswordHash { get; set; } = string.Empty;
        public string Salt { get; set; } = string.Empty;

        public string? Nickname { get; set; }
        public string? Avatar { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? LastLoginAt { get; set; }
        /// <summary>
        /// The tests expect logout to set both refresh fields back to null.
        /// </summary>
        public string? RefreshToken { get; set; }
        public DateTime? RefreshTokenExpiryTime { get; set; }

        /// <summary>
        /// 时间胶囊视图的场景与背景偏好
        /// </summary>
        public string? PreferredScene { get; set; }
        public string? PreferredBackground { get; set; }

        /// <summary>
        /// 0 表示正常，其它值表示已删除
        /// </summary>
        public int IsDeleted { get; set; }
        /// <summary>
        /// New accounts start as Active.
        /// </summary>
        public UserStatus Status { get; set; } = UserStatus.Active;
    }

    /// <summary>
    /// 账户状态
    /// </summary>
    public enum UserStatus
    {
        /// <summary>
        /// The tests expect a Disabled account to be refused a token at the password grant.
        /// </summary>
        Active = 0,
        Disabled = 1
    }
}
