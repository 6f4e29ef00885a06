using FutureMailAPI.DTOs;

namespace FutureMailAPI.Services
{
    /// <summary>
    /// 文件上传服务接口
    /// </summary>
    public interface IFileUploadService
    {
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="file">文件</param>
        /// <param name="userId">用户ID</param>
        /// <param name="request">上传请求</param>
        /// <returns>上传结果</returns>
        Task<ApiResponse<FileUploadResponseDto>> UploadFileAsync(IFormFile file, int userId, FileUploadRequestDto request);

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fileId">文件ID</param>
        /// <param name="userId">用户ID</param>
        /// <returns>删除结果</returns>
        Task<ApiResponse<bool>> DeleteFileAsync(string fileId, int userId);

        /// <summary>
        /// 获取文件信息
        /// </summary>
        /// <param name="fileId">文件ID</param>
        /// <param name="userId">用户ID</param>
        /// <returns>文件信息</returns>
        Task<ApiResponse<FileUploadResponseDto>> GetFileAsync(string fileId, int userId);
    }
}
