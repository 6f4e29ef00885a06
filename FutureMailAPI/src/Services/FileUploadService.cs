/*
 * Stores uploaded files on local disk under uploadPath/userId, or uploadPath/userId/category. Each
 * file is named by a new 32-hex-character id plus the original extension. Its URL is the
 * configured base URL joined with the path relative to the upload root. UploadFileAsync checks
 * size, MIME type against the declared attachment type, extension consistency and category
 * containment before writing, and image uploads also get a "_thumb" copy. DeleteFileAsync and
 * GetFileAsync find files again only by id and user through FindFiles, which searches every
 * subfolder, so no index is kept. The allow-lists set in the constructor drive both validation and
 * the MIME-to-category mapping.
 */
using FutureMailAPI.DTOs;
using FutureMailAPI.Services;

namespace FutureMailAPI.Services
{
    public class FileUploadService : IFileUploadService
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<FileUploadService> _logger;
        /// <summary>
        /// The default "uploads" is relative, so it resolves against the process's current
        /// directory.
        /// </summary>
        private readonly string _uploadPath;
        private readonly string _baseUrl;
        /// <summary>
        /// Measured in bytes. A configured value that is not a number makes long.Parse throw when
        /// the service is constructed.
        /// </summary>
        private readonly long _maxFileSize;
        /// <summary>
        /// The lists are compared exactly, which is why UploadFileAsync lowercases the client's
        /// content type first.
        /// </summary>
        private readonly List<string> _allowedImageTypes;
        private readonly List<string> _allowedVideoTypes;
        private readonly List<string> _allowedDocumentTypes;
        private readonly List<string> _allowedAudioTypes;

        public FileUploadService(IConfiguration configuration, ILogger<FileUploadService> logger)
        {
            _configuration = configuration;
            _logger = logger;
            _uploadPath = configuration["FileUpload:UploadPath"] ?? "uploads";
            _baseUrl = configuration["FileUpload:BaseUrl"] ?? "http://localhost:5054/uploads";
            _maxFileSize = long.Parse(configuration["FileUpload:MaxFileSize"] ?? "104857600"); // 默认100MB
            
            _allowedImageTypes = new List<string> { "image/jpeg", "image/png", "image/gif", "image/webp" };
            _allowedVideoTypes = new List<string> { "video/mp4", "video/avi", "video/mov", "video/wmv" };
            _allowedDocumentTypes = new List<string> { "application/pdf", "application/msword", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" };
            _allowedAudioTypes = new List<string> { "audio/mpeg", "audio/wav", "audio/ogg" };

            // 确保上传目录存在
            EnsureUploadDirectoryExists();
        }

        /// <summary>
        /// Every failure, including disk I/O exceptions and a null request or content type, ends in
        /// an error ApiResponse instead of an exception. The checks run from cheap to costly: empty
        /// file, size, type, extension, category, then the write.
        /// </summary>
        public async Task<ApiResponse<FileUploadResponseDto>> UploadFileAsync(IFormFile file, int userId, FileUploadRequestDto request)
        {
            try
            {
                // 验证文件
                if (file == null || file.Length == 0)
                {
                    return ApiResponse<FileUploadResponseDto>.ErrorResult("请选择要上传的文件");
                }

                if (file.Length > _maxFileSize)
                {
                    // The limit is shown by integer division: 104857600 / 1024 / 1024 = 100, while
                    // a limit of 1572864 bytes would show as 1MB.
                    return ApiResponse<FileUploadResponseDto>.ErrorResult($"文件大小不能超过 {_maxFileSize / 1024 / 1024}MB");
                }

                // 验证文件类型
                var contentType = file.ContentType.ToLower();
                // Any AttachmentType outside the four listed cases accepts every MIME type.
                if (!IsAllowedFileType(contentType, request.Type))
                {
                    return ApiResponse<FileUploadResponseDto>.ErrorResult("不支持的文件类型");
                }

                // 生成唯一文件ID和文件名
                var fileId = GenerateFileId();
                var fileExtension = Path.GetExtension(file.FileName);
                // 声明为已知类型时，扩展名须与它相符，文件才按所验证的类型存放和提供
                if (GetAttachmentType(contentType) != AttachmentType.OTHER && GetContentType(fileExtension) != contentType)
                {
                    // Example: a file declared as image/png but named photo.jpg maps to
                    // image/jpeg, so it is rejected. Since GetContentType lowercases, ".PNG" still
                    // passes.
                    return ApiResponse<FileUploadResponseDto>.ErrorResult("不支持的文件类型");
                }
                // The extension keeps the client's case and may be empty. The GUID id is what
                // makes the name unique.
                var fileName = $"{fileId}{fileExtension}";
                
                // 创建用户目录
                var userDirectory = Path.Combine(_uploadPath, userId.ToString());
                var categoryDirectory = string.IsNullOrEmpty(request.Category) ? userDirectory : Path.Combine(userDirectory, request.Category);
                // 分类目录须留在用户目录之内
                if (!Path.GetFullPath(categoryDirectory + Path.DirectorySeparatorChar).StartsWith(Path.GetFullPath(userDirectory) + Path.DirectorySeparatorChar))
                {
                    // Both sides end with a separator. Category "../7" resolves to uploads/7/,
                    // outside uploads/5/, and "../50" gives uploads/50/, which does not start with
                    // "uploads/5/", so both are rejected. A rooted category replaces the whole
                    // path in Path.Combine and fails the same test.
                    return ApiResponse<FileUploadResponseDto>.ErrorResult("文件分类无效");
                }
                Directory.CreateDirectory(categoryDirectory);

                // 保存文件
                var filePath = Path.Combine(categoryDirectory, fileName);
                // FileMode.Create would overwrite an existing file, but the GUID name makes that
                // unexpected.
                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    await file.CopyToAsync(stream);
                }

                // 生成缩略图（仅图片）
                string thumbnailUrl = string.Empty;
                // The thumbnail depends on the declared type, which was checked against the image
                // allow-list. The call returns a filesystem path, or an empty string on failure.
                if (request.Type == AttachmentType.IMAGE)
                {
                    thumbnailUrl = await GenerateThumbnailAsync(filePath, fileName, categoryDirectory);
                }

                // 生成访问URL
                var relativePath = Path.GetRelativePath(_uploadPath, filePath).Replace("\\", "/");
                // Example: uploads/5/avatars/abc.png gives "5/avatars/abc.png", and therefore
                // {baseUrl}/5/avatars/abc.png. Backslashes are turned into slashes so Windows
                // paths form valid URLs.
                var fileUrl = $"{_baseUrl}/{relativePath}";
                
                if (!string.IsNullOrEmpty(thumbnailUrl))
                {
                    // Until this line thumbnailUrl holds a disk path, which is rewritten into a
                    // URL the same way as the main file.
                    var relativeThumbnailPath = Path.GetRelativePath(_uploadPath, thumbnailUrl).Replace("\\", "/");
                    thumbnailUrl = $"{_baseUrl}/{relativeThumbnailPath}";
                }

                // FileName and ContentType are the client's originals, not the stored "{id}{ext}"
                // name or the lowercased type.
                var response = new FileUploadResponseDto
                {
                    FileId = fileId,
                    FileName = file.FileName,
                    FileUrl = fileUrl,
                    ThumbnailUrl = thumbnailUrl,
                    FileSize = file.Length,
                    ContentType = file.ContentType,
                    Type = request.Type,
                    UploadedAt = DateTime.UtcNow
                };

                return ApiResponse<FileUploadResponseDto>.SuccessResult(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "上传文件时发生错误");
                return ApiResponse<FileUploadResponseDto>.ErrorResult("上传文件失败");
            }
        }

        /// <summary>
        /// No awaits are made, so this runs synchronously. It deletes the main file and its
        /// thumbnail wherever they sit under the user's folder, and keeps going after a failed
        /// delete, so an error result can still mean some files are gone.
        /// </summary>
        public async Task<ApiResponse<bool>> DeleteFileAsync(string fileId, int userId)
        {
            try
            {
                // With an empty id the search pattern becomes "*". The name filter would then
                // match files such as ".png", whose name without extension is empty.
                if (string.IsNullOrEmpty(fileId))
                {
                    return ApiResponse<bool>.ErrorResult("文件不存在");
                }

                var userDirectory = Path.Combine(_uploadPath, userId.ToString());
                if (!Directory.Exists(userDirectory))
                {
                    return ApiResponse<bool>.ErrorResult("文件不存在");
                }

                // 查找文件（支持不同扩展名）
                var files = FindFiles(userDirectory, fileId);
                if (files.Length == 0)
                {
                    return ApiResponse<bool>.ErrorResult("文件不存在");
                }

                // 删除主文件和缩略图
                var failed = false;
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, $"删除文件 {file} 失败");
                        failed = true;
                    }
                }

                if (failed)
                {
                    return ApiResponse<bool>.ErrorResult("删除文件失败");
                }

                return ApiResponse<bool>.SuccessResult(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "删除文件时发生错误");
                return ApiResponse<bool>.ErrorResult("删除文件失败");
            }
        }

        public async Task<ApiResponse<FileUploadResponseDto>> GetFileAsync(string fileId, int userId)
        {
            try
            {
                var userDirectory = Path.Combine(_uploadPath, userId.ToString());
                if (!Directory.Exists(userDirectory))
                {
                    return ApiResponse<FileUploadResponseDto>.ErrorResult("文件不存在");
                }

                var files = FindFiles(userDirectory, fileId);
                if (files.Length == 0)
                {
                    return ApiResponse<FileUploadResponseDto>.ErrorResult("文件不存在");
                }

                // Prefers the main file. The fallback to files[0] covers the case where only the
                // "_thumb" copy is left.
                var mainFile = files.FirstOrDefault(f => !f.Contains("_thumb."));
                if (mainFile == null)
                {
                    mainFile = files[0];
                }

                var fileInfo = new FileInfo(mainFile);
                var relativePath = Path.GetRelativePath(_uploadPath, mainFile).Replace("\\", "/");
                var fileUrl = $"{_baseUrl}/{relativePath}";
                
                var thumbnailFile = files.FirstOrDefault(f => f.Contains("_thumb."));
                string thumbnailUrl = string.Empty;
                if (thumbnailFile != null)
                {
                    var relativeThumbnailPath = Path.GetRelativePath(_uploadPath, thumbnailFile).Replace("\\", "/");
                    thumbnailUrl = $"{_baseUrl}/{relativeThumbnailPath}";
                }

                // The type is derived from the stored extension, not the type declared at upload.
                // An unknown extension becomes application/octet-stream, and therefore OTHER.
                var contentType = GetContentType(fileInfo.Extension);
                var attachmentType = GetAttachmentType(contentType);

                // FileName here is the stored "{id}{ext}" name, and UploadedAt is the file
                // system's creation time, unlike the upload response.
                var response = new FileUploadResponseDto
                {
                    FileId = fileId,
                    FileName = fileInfo.Name,
                    FileUrl = fileUrl,
                    ThumbnailUrl = thumbnailUrl,
                    FileSize = fileInfo.Length,
                    ContentType = contentType,
                    Type = attachmentType,
                    UploadedAt = fileInfo.CreationTimeUtc
                };

                return ApiResponse<FileUploadResponseDto>.SuccessResult(response);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "获取文件信息时发生错误");
                return ApiResponse<FileUploadResponseDto>.ErrorResult("获取文件信息失败");
            }
        }

        private void EnsureUploadDirectoryExists()
        {
            if (!Directory.Exists(_uploadPath))
            {
                Directory.CreateDirectory(_uploadPath);
            }
        }

        /// <summary>
        /// A content type passes only if it is in the list for the declared type. Example:
        /// image/png declared as VIDEO is rejected.
        /// </summary>
        private bool IsAllowedFileType(string contentType, AttachmentType type)
        {
            return type switch
            {
                AttachmentType.IMAGE => _allowedImageTypes.Contains(contentType),
                AttachmentType.VIDEO => _allowedVideoTypes.Contains(contentType),
                AttachmentType.DOCUMENT => _allowedDocumentTypes.Contains(contentType),
                AttachmentType.VOICE => _allowedAudioTypes.Contains(contentType),
                _ => true // 其他类型允许
            };
        }

        /// <summary>
        /// 用户目录下名为该文件ID的文件及其缩略图（任意扩展名）
        /// </summary>
        private static string[] FindFiles(string userDirectory, string fileId)
        {
            // The "{fileId}*" pattern narrows the disk scan. The Where clause keeps only an exact
            // id or id_thumb, so id "abc" does not match "abcd.png" or "abc_old.png".
            // AllDirectories also reaches the category subfolders.
            return Directory.GetFiles(userDirectory, $"{fileId}*", SearchOption.AllDirectories)
                .Where(f => Path.GetFileNameWithoutExtension(f) is var name && (name == fileId || name == fileId + "_thumb"))
                .ToArray();
        }

        private string GenerateFileId()
        {
            // The "N" format gives 32 hex digits with no hyphens, so the id is also safe to use as
            // a file name.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The "thumbnail" is a byte-for-byte copy named {id}_thumb{ext} in the same folder.
        /// File.Copy throws if that name already exists. Any failure is logged and returns an empty
        /// string, so the upload still succeeds without a thumbnail.
        /// </summary>
        private async Task<string> GenerateThumbnailAsync(string filePath, string fileName, string directory)
        {
            try
            {
                // 复制原文件作为缩略图
                var fileExtension = Path.GetExtension(fileName);
                var thumbnailFileName = Path.GetFileNameWithoutExtension(fileName) + "_thumb" + fileExtension;
                var thumbnailPath = Path.Combine(directory, thumbnailFileName);
                
                File.Copy(filePath, thumbnailPath);
                return thumbnailPath;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "生成缩略图失败");
                return string.Empty;
            }
        }

        /// <summary>
        /// Used both to check extensions on upload and to describe stored files. Every MIME type in
        /// the allow-lists needs an extension here; otherwise the extension check in
        /// UploadFileAsync rejects that type.
        /// </summary>
        private string GetContentType(string extension)
        {
            return extension.ToLower() switch
            {
                ".jpg" or ".jpeg" => "image/jpeg",
                ".png" => "image/png",
                ".gif" => "image/gif",
                ".webp" => "image/webp",
                ".mp4" => "video/mp4",
                ".avi" => "video/avi",
                ".mov" => "video/mov",
                ".wmv" => "video/wmv",
                ".mp3" => "audio/mpeg",
                ".wav" => "audio/wav",
                ".ogg" => "audio/ogg",
                ".pdf" => "application/pdf",
                ".doc" => "application/msword",
                ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                _ => "application/octet-stream"
            };
        }

        /// <summary>
        /// The four lists share no entries, so the order of checks does not change the result.
        /// Anything unlisted, including application/octet-stream, falls through to OTHER.
        /// </summary>
        private AttachmentType GetAttachmentType(string contentType)
        {
            if (_allowedImageTypes.Contains(contentType))
                return AttachmentType.IMAGE;
            if (_allowedVideoTypes.Contains(contentType))
                return AttachmentType.VIDEO;
            if (_allowedAudioTypes.Contains(contentType))
                return AttachmentType.VOICE;
            if (_allowedDocumentTypes.Contains(contentType))
                return AttachmentType.DOCUMENT;
            
            return AttachmentType.OTHER;
        }
    }
}
