using System.ComponentModel.DataAnnotations;

namespace FutureMailAPI.DTOs;

/// <summary>
/// 文件上传请求DTO
/// </summary>
public class FileUploadRequestDto
{
    /// <summary>
    /// 文件类型
    /// </summary>
    public AttachmentType Type { get; set; }

    /// <summary>
    /// 文件分类 (用于存储路径分类)
    /// </summary>
    public string? Category { get; set; }
}

/// <summary>
/// 带文件的文件上传请求DTO
/// </summary>
public class FileUploadWithFileRequestDto : FileUploadRequestDto
{
    /// <summary>
    /// 上传的文件
    /// </summary>
    public IFormFile File { get; set; } = null!;
}
