/*
 * Accepts multipart form uploads from the signed-in user for attachments and avatars, and both go
 * through the same file upload service call. Each action checks the caller's id (401 when not
 * positive), rejects a missing or empty file with 400, then forwards the file, the id and the
 * whole request DTO. Success false gives 400, and a thrown exception is logged and gives 500.
 */
using Microsoft.AspNetCore.Mvc;
using FutureMailAPI.Services;
using FutureMailAPI.DTOs;

namespace FutureMailAPI.Controllers
{
    [ApiController]
    [Route("api/v1/upload")]
    public class UploadController : BaseController
    {
        private readonly IFileUploadService _fileUploadService;
        private readonly ILogger<UploadController> _logger;

        public UploadController(IFileUploadService fileUploadService, ILogger<UploadController> logger)
        {
            _fileUploadService = fileUploadService;
            _logger = logger;
        }

        /// <summary>
        /// 上传附件
        /// </summary>
        [HttpPost("attachment")]
        public async Task<IActionResult> UploadAttachment([FromForm] FileUploadWithFileRequestDto request)
        {
            try
            {
                var userId = GetCurrentUserId();
                if (userId <= 0)
                {
                    return Unauthorized(ApiResponse<object>.ErrorResult("无效的用户令牌"));
                }

                // A zero-byte file is refused here as well as a missing one, so this action never
                // hands the service an empty upload.
                if (request.File == null || request.File.Length == 0)
                {
                    return BadRequest(ApiResponse<object>.ErrorResult("请选择要上传的文件"));
                }
                
                // The request object goes along with its File, so the service sees Type,
                // Description and Category exactly as the client sent them.
                var result = await _fileUploadService.UploadFileAsync(request.File, userId, request);
                
                if (result.Success)
                {
                    return Ok(result);
                }
                
                return BadRequest(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "上传附件时发生错误");
                return StatusCode(500, ApiResponse<FileUploadResponseDto>.ErrorResult("服务器内部错误"));
            }
        }

        /// <summary>
        /// 上传头像
        /// </summary>
        [HttpPost("avatar")]
        public async Task<IActionResult> UploadAvatar([FromForm] FileUploadWithFileRequestDto request)
        {
            try
            {
                var userId = GetCurrentUserId();
                if (userId <= 0)
                {
                    return Unauthorized(ApiResponse<object>.ErrorResult("无效的用户令牌"));
                }

                if (request.File == null || request.File.Length == 0)
                {
                    return BadRequest(ApiResponse<object>.ErrorResult("请选择要上传的头像文件"));
                }

                // 头像只允许图片类型
                request.Type = AttachmentType.IMAGE;
                // Whatever Type and Category the client sent are overwritten before the call, so
                // an avatar always reaches the service as IMAGE in category avatar. Description is
                // passed through unchanged.
                request.Category = "avatar";
                
                var result = await _fileUploadService.UploadFileAsync(request.File, userId, request);
                
                if (result.Success)
                {
                    return Ok(result);
                }
                
                return BadRequest(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "上传头像时发生错误");
                return StatusCode(500, ApiResponse<FileUploadResponseDto>.ErrorResult("服务器内部错误"));
            }
        }
    }
}
