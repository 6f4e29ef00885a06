/*
 * Reads the signed-in user's numeric id from the NameIdentifier claim of the request's principal,
 * returning null when there is no principal, no such claim, or a value that does not parse as an
 * int.
 */
using System.Security.Claims;

namespace FutureMailAPI.Extensions
{
    /// <summary>
    /// HttpContext扩展方法
    /// </summary>
    public static class HttpContextExtensions
    {
        /// <summary>
        /// 获取当前用户ID
        /// </summary>
        /// <param name="context">HTTP上下文</param>
        /// <returns>用户ID，如果未提供则返回null</returns>
        public static int? GetCurrentUserId(this HttpContext context)
        {
            // 从已认证令牌的声明中获取userId
            var userIdValue = context.User?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            if (!string.IsNullOrEmpty(userIdValue))
            {
                if (int.TryParse(userIdValue, out var userId))
                {
                    return userId;
                }
            }
            return null;
        }
    }
}
