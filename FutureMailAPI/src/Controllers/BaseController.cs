/*
 * Gives derived controllers helpers that read the current user's id, email, name and client id
 * from the request's claims, falling back to 0 or an empty string when a claim is missing.
 */
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace FutureMailAPI.Controllers
{
    [ApiController]
    public partial class BaseController : ControllerBase
    {
        protected int GetCurrentUserId()
        {
            var userIdClaim = User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            // A claim of "42" gives 42, while a missing claim or "abc" gives 0.
            return int.TryParse(userIdClaim, out int userId) ? userId : 0;
        }

        protected string GetCurrentUserEmail()
        {
            return User.FindFirst(ClaimTypes.Email)?.Value ?? string.Empty;
        }

        protected string GetCurrentUsername()
        {
            return User.FindFirst(ClaimTypes.Name)?.Value ?? string.Empty;
        }

        protected string GetCurrentClientId()
        {
            // 支持 OAuth 2.0 客户端模式
            return User.FindFirst("client_id")?.Value ?? GetCurrentUserId().ToString();
        }
    }
}
