/*
 * Stores one issued access and refresh token pair per row for a user, together with its creation,
 * last-use and expiry times.
 */
namespace FutureMailAPI.Models
{
    /// <summary>
    /// OAuth令牌记录；撤销时 ExpiresAt 设为当前时间
    /// </summary>
    public class OAuthToken
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string AccessToken { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        public DateTime ExpiresAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime LastUsedAt { get; set; }
    }
}
