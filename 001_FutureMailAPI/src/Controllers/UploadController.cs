/*
 * Accepts form uploads at api/v1/upload for attachments and avatars. Both routes bind the same
 * request type and answer with an empty 200 OK.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace FutureMailAPI.Controllers;

[ApiController]
[Route("api/v1/upload")]
public class UploadController : BaseController
{
    public UploadController(
        IFileUploadService fileUploadService,
        ILogger<UploadController> logger)
    {
    }

    /// <summary>
    /// 上传附件
    /// </summary>
    [HttpPost("attachment")]
    public async Task<IActionResult> UploadAttachment([FromForm] FileUploadWithFileRequestDto request)
    {
        return await Task.FromResult<IActionResult>(Ok());
    }

    /// <summary>
    /// 上传头像
    /// </summary>
    [HttpPost("avatar")]
    public async Task<IActionResult> UploadAvatar([FromForm] FileUploadWithFileRequestDto request)
    {
        return await Task.FromResult<IActionResult>(Ok());
    }
}
