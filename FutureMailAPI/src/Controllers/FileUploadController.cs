using FutureMailAPI.DTOs;
using FutureMailAPI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace FutureMailAPI.Controllers
{
    /// <summary>
    /// The route token resolves to api/v1/FileUpload; each action passes the caller's user id so
    /// the service can limit access to that user's files.
    /// </summary>
    [ApiController]
    [Route("api/v1/[controller]")]
    public class FileUploadController : BaseController
    {
        private readonly IFileUploadService _fileUploadService;

        public FileUploadController(IFileUploadService fileUploadService, ILogger<FileUploadController> logger) 
            : base()
        {
            _fileUploadService = fileUploadService;
        }

        /// <summary>
        /// 上传邮件附件
        /// </summary>
        [HttpPost("attachment")]
        public async Task<IActionResult> UploadAttachment([FromForm] FileUploadWithFileRequestDto request)
        {
            var userId = GetCurrentUserId();
            
            // A form without a file part binds File as null; rejecting it here keeps null out of
            // the upload service.
            if (request.File == null)
                return BadRequestResponse("请选择要上传的文件");

            var result = await _fileUploadService.UploadFileAsync(request.File, userId, request);
            return Success(result);
        }

        /// <summary>
        /// 上传用户头像
        /// </summary>
        [HttpPost("avatar")]
        public async Task<IActionResult> UploadAvatar([FromForm] FileUploadWithFileRequestDto request)
        {
            var userId = GetCurrentUserId();
            
            // Same guard as for attachments, because both endpoints bind the same request DTO.
            if (request.File == null)
                return BadRequestResponse("请选择要上传的头像文件");

            // 头像只允许图片类型
            request.Type = AttachmentType.IMAGE;
            request.Category = "avatar";

            var result = await _fileUploadService.UploadFileAsync(request.File, userId, request);
            return Success(result);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        [HttpDelete("{fileId}")]
        public async Task<IActionResult> DeleteFile(string fileId)
        {
            var userId = GetCurrentUserId();
            var result = await _fileUploadService.DeleteFileAsync(fileId, userId);
            
            // A failed result is not broken down, so a missing file and a file owned by another user give
            // the same response.
            if (!result.Success)
                return BadRequestResponse("删除文件失败，文件不存在或无权限");
            
            return Success(result);
        }

        /// <summary>
        /// 获取文件信息
        /// </summary>
        [HttpGet("info/{fileId}")]
        public async Task<IActionResult> GetFile(string fileId)
        {
            var userId = GetCurrentUserId();
            var file = await _fileUploadService.GetFileAsync(fileId, userId);
            
            // A failed result covers both a missing file and one the caller may not see; both return not
            // found with one message.
            if (!file.Success)
                return NotFoundResponse("文件不存在或无权限访问");
            
            return Success(file);
        }
    }
}
