/*
 * Serves subscription and profile reads at api/v1/user with no id in the route, and each answers
 * with an empty 200 OK. Per-id user operations are in UsersController at api/v1/users.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace FutureMailAPI.Controllers;

[ApiController]
[Route("api/v1/user")]
public class UserController : BaseController
{
    public UserController(
        IPersonalSpaceService personalSpaceService,
        ILogger<UserController> logger)
    {
    }

    [HttpGet("subscription")]
    public async Task<IActionResult> GetSubscription()
    {
        return Ok();
    }

    /// <summary>
    /// 获取用户信息（包括头像）
    /// </summary>
    [HttpGet("profile")]
    public async Task<IActionResult> GetUserProfile()
    {
        return Ok();
    }
}
