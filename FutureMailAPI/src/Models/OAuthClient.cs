/*
 * Holds a registered OAuth client's id, secret, display name and active flag with its timestamps.
 * Redirect URIs and scopes are kept as JSON array text, so any code using them must parse and
 * serialise them itself.
 */
namespace FutureMailAPI.Models
{
    /// <summary>
    /// OAuth客户端
    /// </summary>
    public class OAuthClient
    {
        public int Id { get; set; }
        public string ClientId { get; set; } = string.Empty;
        public string ClientSecret { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// JSON数组文本
        /// </summary>
        public string RedirectUris { get; set; } = string.Empty;

        /// <summary>
        /// JSON数组文本
        /// </summary>
        public string Scopes { get; set; } = string.Empty;

        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
