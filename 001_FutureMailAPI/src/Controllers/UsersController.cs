/*
 * Offers read, update and password-change endpoints keyed by an int id in the route under
 * api/v1/users, each answering with an empty 200 OK.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace FutureMailAPI.Controllers;

[ApiController]
[Route("api/v1/users")]
public class UsersController : BaseController
{
    public UsersController(
        IUserService userService,
        ILogger<UsersController> logger)
    {
    }

    /// <summary>
    /// 获取用户信息
    /// </summary>
    [HttpGet("{id}")]
    public async Task<IActionResult> GetUser(int id)
    {
        return Ok();
    }

    /// <summary>
    /// 更新用户信息
    /// </summary>
    [HttpPut("{id}")]
    public async Task<IActionResult> UpdateUser(int id, [FromBody] UserUpdateDto updateDto)
    {
        return Ok();
    }

    /// <summary>
    /// 修改密码
    /// </summary>
    [HttpPost("{id}/change-password")]
    public async Task<IActionResult> ChangePassword(int id, [FromBody] ChangePasswordDto changePasswordDto)
    {
        return Ok();
    }
}
