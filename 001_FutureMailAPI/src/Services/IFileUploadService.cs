/*
 * Declares per-user file operations: uploading an IFormFile with request options, and fetching or
 * deleting a stored file by its string id.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using FutureMailAPI.Data;
using FutureMailAPI.DTOs;
using FutureMailAPI.Models;

namespace FutureMailAPI.Services;

public interface IFileUploadService
{
    Task<ApiResponse<FileUploadResponseDto>> UploadFileAsync(IFormFile file, int userId, FileUploadRequestDto request);
    /// <summary>
    /// Delete and fetch take the userId alongside the fileId.
    /// </summary>
    Task<ApiResponse<bool>> DeleteFileAsync(string fileId, int userId);
    Task<ApiResponse<FileUploadResponseDto>> GetFileAsync(string fileId, int userId);
}
