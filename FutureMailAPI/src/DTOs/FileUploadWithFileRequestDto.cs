using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;

namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// 包含文件的文件上传请求DTO
    /// </summary>
    public class FileUploadWithFileRequestDto : FileUploadRequestDto
    {
        /// <summary>
        /// 文件
        /// </summary>
        [Required(ErrorMessage = "文件不能为空")]
        public IFormFile File { get; set; } = null!;
    }
}
