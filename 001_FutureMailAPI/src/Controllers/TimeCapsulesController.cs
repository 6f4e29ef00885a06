/*
 * Exposes the time capsule HTTP endpoints under api/v1/TimeCapsules, which is the class name
 * without its Controller suffix. They cover create, read, paged list, update and delete, a public
 * list, claiming a public capsule, a view endpoint and a style update. Every action as written
 * answers with an empty 200 OK. No state is shared between actions, and no order of calls is
 * required.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace FutureMailAPI.Controllers;

[ApiController]
[Route("api/v1/[controller]")]
public class TimeCapsulesController : BaseController
{
    public TimeCapsulesController(
        ITimeCapsuleService timeCapsuleService,
        ILogger<TimeCapsulesController> logger)
    {
    }

    /// <summary>
    /// 创建时间胶囊
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> CreateTimeCapsule([FromBody] TimeCapsuleCreateDto createDto)
    {
        return Ok();
    }

    /// <summary>
    /// 获取时间胶囊详情
    /// </summary>
    [HttpGet("{capsuleId}")]
    public async Task<IActionResult> GetTimeCapsule(int capsuleId)
    {
        return await Task.FromResult<IActionResult>(Ok());
    }

    /// <summary>
    /// 获取时间胶囊列表（分页）
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetTimeCapsules([FromQuery] TimeCapsuleListQueryDto queryDto)
    {
        return Ok();
    }

    /// <summary>
    /// 更新时间胶囊
    /// </summary>
    [HttpPut("{capsuleId}")]
    public async Task<IActionResult> UpdateTimeCapsule(int capsuleId, [FromBody] TimeCapsuleUpdateDto updateDto)
    {
        return Ok();
    }

    /// <summary>
    /// 删除时间胶囊
    /// </summary>
    [HttpDelete("{capsuleId}")]
    public async Task<IActionResult> DeleteTimeCapsule(int capsuleId)
    {
        return Ok();
    }

    /// <summary>
    /// 获取公开胶囊列表
    /// </summary>
    [HttpGet("public")]
    [AllowAnonymous]
    public async Task<IActionResult> GetPublicTimeCapsules([FromQuery] TimeCapsuleListQueryDto queryDto)
    {
        return await Task.FromResult<IActionResult>(Ok());
    }

    /// <summary>
    /// 领取公开胶囊
    /// </summary>
    [HttpPost("public/{capsuleId}/claim")]
    public async Task<IActionResult> ClaimPublicCapsule(int capsuleId)
    {
        return await Task.FromResult<IActionResult>(Ok());
    }

    /// <summary>
    /// 获取时间胶囊界面数据
    /// </summary>
    [HttpGet("view")]
    public async Task<IActionResult> GetTimeCapsuleView()
    {
        return await Task.FromResult<IActionResult>(Ok());
    }

    /// <summary>
    /// 更新时间胶囊样式
    /// </summary>
    [HttpPut("{capsuleId}/style")]
    public async Task<IActionResult> UpdateTimeCapsuleStyle(int capsuleId, [FromBody] TimeCapsuleStyleUpdateDto updateDto)
    {
        return await Task.FromResult<IActionResult>(Ok());
    }
}
