using System.ComponentModel.DataAnnotations;

namespace FutureMailAPI.DTOs
{
    /// <summary>
    /// 附件类型枚举
    /// </summary>
    public enum AttachmentType
    {
        /// <summary>
        /// 图片
        /// </summary>
        IMAGE = 0,

        /// <summary>
        /// 音频
        /// </summary>
        VOICE = 1,

        /// <summary>
        /// 视频
        /// </summary>
        VIDEO = 2,

        /// <summary>
        /// 文档
        /// </summary>
        DOCUMENT = 3,

        /// <summary>
        /// 其他
        /// </summary>
        OTHER = 4
    }

    /// <summary>
    /// 文件上传请求DTO
    /// </summary>
    public class FileUploadRequestDto
    {
        /// <summary>
        /// 文件类型
        /// </summary>
        [Required(ErrorMessage = "文件类型不能为空")]
        public AttachmentType Type { get; set; }

        /// <summary>
        /// 文件描述
        /// </summary>
        [StringLength(500, ErrorMessage = "描述长度不能超过500个字符")]
        public string? Description { get; set; }

        /// <summary>
        /// 文件分类
        /// </summary>
        [StringLength(100, ErrorMessage = "分类长度不能超过100个字符")]
        public string? Category { get; set; }
    }

    /// <summary>
    /// 文件上传响应DTO
    /// </summary>
    public class FileUploadResponseDto
    {
        /// <summary>
        /// 文件ID
        /// </summary>
        public string FileId { get; set; } = string.Empty;

        /// <summary>
        /// 原始文件名
        /// </summary>
        public string FileName { get; set; } = string.Empty;

        /// <summary>
        /// 文件访问URL
        /// </summary>
        public string FileUrl { get; set; } = string.Empty;

        /// <summary>
        /// 缩略图URL（仅图片）
        /// </summary>
        public string ThumbnailUrl { get; set; } = string.Empty;

        /// <summary>
        /// 文件类型
        /// </summary>
        public AttachmentType Type { get; set; }

        /// <summary>
        /// 文件大小（字节）
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// MIME类型
        /// </summary>
        public string ContentType { get; set; } = string.Empty;

        /// <summary>
        /// 上传时间
        /// </summary>
        public DateTime UploadedAt { get; set; }
    }

    /// <summary>
    /// 文件上传表单数据DTO
    /// </summary>
    public class FileUploadFormDto
    {
        /// <summary>
        /// 文件类型（可空，未提交时 Required 才会生效）
        /// </summary>
        [Required(ErrorMessage = "文件类型不能为空")]
        public AttachmentType? Type { get; set; }

        /// <summary>
        /// 文件描述
        /// </summary>
        [StringLength(500, ErrorMessage = "描述长度不能超过500个字符")]
        public string? Description { get; set; }

        /// <summary>
        /// 文件分类
        /// </summary>
        [StringLength(100, ErrorMessage = "分类长度不能超过100个字符")]
        public string? Category { get; set; }
    }
}
