/*
 * Lets a user read and change their own account, identified by the numeric id in the route,
 * through the user service. Each action reads the caller's id and answers 401 when it is not
 * positive. It answers 403 through Forbid when the route id differs from the caller's id, so the
 * service is only ever called with the caller's own id. Actions that take a body check model state
 * first.
 */
using Microsoft.AspNetCore.Mvc;
using FutureMailAPI.Services;
using FutureMailAPI.DTOs;

namespace FutureMailAPI.Controllers
{
    [ApiController]
    [Route("api/v1/users")]
    public class UsersController : BaseController
    {
        private readonly IUserService _userService;
        private readonly ILogger<UsersController> _logger;

        public UsersController(IUserService userService, ILogger<UsersController> logger)
        {
            _userService = userService;
            _logger = logger;
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="id">用户ID</param>
        /// <returns>用户信息</returns>
        [HttpGet("{id}")]
        public async Task<IActionResult> GetUser(int id)
        {
            // 验证用户是否有权限访问该用户信息
            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<UserResponseDto>.ErrorResult("未授权访问"));
            }

            // 只允许用户查看自己的信息
            if (currentUserId != id)
            {
                // For example, caller 7 requesting api/v1/users/8 gets 403 here before the service
                // is touched. Forbid goes through the authentication handler and carries no
                // ApiResponse body.
                return Forbid();
            }

            var result = await _userService.GetUserByIdAsync(id);
            
            if (!result.Success)
            {
                // A lookup failure becomes 404, while update and password failures below become
                // 400.
                return NotFound(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 更新用户信息
        /// </summary>
        /// <param name="id">用户ID</param>
        /// <param name="updateDto">更新数据</param>
        /// <returns>更新后的用户信息</returns>
        [HttpPut("{id}")]
        public async Task<IActionResult> UpdateUser(int id, [FromBody] UserUpdateDto updateDto)
        {
            // Validation comes before the identity checks, so an unauthenticated request with an
            // invalid body gets 400, not 401.
            if (!ModelState.IsValid)
            {
                return BadRequest(ApiResponse<UserResponseDto>.ErrorResult("输入数据无效"));
            }

            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<UserResponseDto>.ErrorResult("未授权访问"));
            }

            // 只允许用户修改自己的信息
            if (currentUserId != id)
            {
                return Forbid();
            }

            var result = await _userService.UpdateUserAsync(id, updateDto);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="id">用户ID</param>
        /// <param name="changePasswordDto">密码修改数据</param>
        /// <returns>修改结果</returns>
        [HttpPost("{id}/change-password")]
        public async Task<IActionResult> ChangePassword(int id, [FromBody] ChangePasswordDto changePasswordDto)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ApiResponse<bool>.ErrorResult("输入数据无效"));
            }

            var currentUserId = GetCurrentUserId();
            if (currentUserId <= 0)
            {
                return Unauthorized(ApiResponse<bool>.ErrorResult("未授权访问"));
            }

            // 只允许用户修改自己的密码
            if (currentUserId != id)
            {
                return Forbid();
            }

            // Only reached when the route id equals the caller's id; the service decides whether
            // the change succeeds, and a failure gives 400.
            var result = await _userService.ChangePasswordAsync(id, changePasswordDto);
            
            if (!result.Success)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }
    }
}
