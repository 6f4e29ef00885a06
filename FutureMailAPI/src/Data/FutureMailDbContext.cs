/*
 * Exposes the six entity sets that the services query and save through. Each property calls
 * Set<T>() on every access, so none of them is ever null and the constructor has nothing to set
 * up.
 */
using FutureMailAPI.Models;
using Microsoft.EntityFrameworkCore;

namespace FutureMailAPI.Data
{
    /// <summary>
    /// 数据库上下文（SQLite，启动时由 InitializationService 创建）
    /// </summary>
    public class FutureMailDbContext : DbContext
    {
        /// <summary>
        /// The options, including the connection string, come from the host; the test factory swaps
        /// that string for a temporary file.
        /// </summary>
        public FutureMailDbContext(DbContextOptions<FutureMailDbContext> options) : base(options)
        {
        }

        public DbSet<User> Users => Set<User>();
        public DbSet<SentMail> SentMails => Set<SentMail>();
        public DbSet<ReceivedMail> ReceivedMails => Set<ReceivedMail>();
        public DbSet<TimeCapsule> TimeCapsules => Set<TimeCapsule>();
        public DbSet<OAuthToken> OAuthTokens => Set<OAuthToken>();
        public DbSet<OAuthClient> OAuthClients => Set<OAuthClient>();
    }
}
