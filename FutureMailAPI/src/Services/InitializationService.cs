/*
 * Prepares the database at startup: InitializeAsync first makes sure the schema exists, then seeds
 * one OAuth client under a fixed client ID unless a row with that ID is already present. Redirect
 * URIs and scopes are stored as JSON array strings rather than separate rows.
 */
using Microsoft.EntityFrameworkCore;
using FutureMailAPI.Data;
using FutureMailAPI.Models;
using System.Text.Json;

namespace FutureMailAPI.Services
{
    /// <summary>
    /// 系统初始化服务
    /// </summary>
    public class InitializationService : IInitializationService
    {
        /// <summary>
        /// One context serves both steps: creating the schema, then querying for and inserting the
        /// client.
        /// </summary>
        private readonly FutureMailDbContext _context;
        private readonly ILogger<InitializationService> _logger;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="context">数据库上下文</param>
        /// <param name="logger">日志记录器</param>
        /// <param name="configuration">配置（默认客户端密钥取自 OAuth:DefaultClientSecret）</param>
        public InitializationService(FutureMailDbContext context, ILogger<InitializationService> logger, IConfiguration configuration)
        {
            _context = context;
            _logger = logger;
            _configuration = configuration;
        }

        /// <summary>
        /// 初始化系统
        /// </summary>
        public async Task InitializeAsync()
        {
            // 确保数据库已创建
            await _context.Database.EnsureCreatedAsync();

            // 创建默认OAuth客户端（如果不存在）
            await CreateDefaultOAuthClientAsync();

            _logger.LogInformation("系统初始化完成");
        }

        /// <summary>
        /// 创建默认OAuth客户端
        /// </summary>
        private async Task CreateDefaultOAuthClientAsync()
        {
            // This fixed ID is the only lookup key, so later runs find the seeded row and skip
            // creation.
            var defaultClientId = "futuremail_default_client";
            
            // The OAuthClients table exists here only because InitializeAsync ran
            // EnsureCreatedAsync before calling this method.
            var existingClient = await _context.OAuthClients
                .FirstOrDefaultAsync(c => c.ClientId == defaultClientId);

            if (existingClient == null)
            {
                // The secret is read only when the client is missing, so a missing configuration
                // value makes startup fail on a fresh database but not on one already seeded.
                var defaultClient = new OAuthClient
                {
                    ClientId = defaultClientId,
                    ClientSecret = _configuration["OAuth:DefaultClientSecret"] ?? throw new InvalidOperationException("默认OAuth客户端密钥未配置"),
                    Name = "FutureMail默认客户端",
                    RedirectUris = JsonSerializer.Serialize(new[] { "http://localhost:3000/callback", "http://localhost:8080/callback" }),
                    Scopes = JsonSerializer.Serialize(new[] { "read", "write" }),
                    IsActive = true,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                };

                _context.OAuthClients.Add(defaultClient);
                // Add only tracks the entity, and this call writes the row.
                await _context.SaveChangesAsync();

                _logger.LogInformation("默认OAuth客户端创建成功");
            }
            else
            {
                _logger.LogInformation("默认OAuth客户端已存在");
            }
        }
    }
}
