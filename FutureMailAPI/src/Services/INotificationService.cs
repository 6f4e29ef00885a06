using FutureMailAPI.DTOs;

namespace FutureMailAPI.Services;

/// <summary>
/// Device registration, settings, listing and sending are all keyed by userId; notification and
/// device ids are strings, not ints.
/// </summary>
public interface INotificationService
{
    /// <summary>
    /// Đăng ký thiết bị để nhận thông báo
    /// </summary>
    Task<ApiResponse<NotificationDeviceResponseDto>> RegisterDeviceAsync(int userId, NotificationDeviceRequestDto request);
    
    /// <summary>
    /// Hủy đăng ký thiết bị
    /// </summary>
    Task<ApiResponse<bool>> UnregisterDeviceAsync(int userId, string deviceId);
    
    /// <summary>
    /// Lấy cài đặt thông báo
    /// </summary>
    Task<ApiResponse<NotificationSettingsDto>> GetNotificationSettingsAsync(int userId);
    
    /// <summary>
    /// Cập nhật cài đặt thông báo
    /// </summary>
    Task<ApiResponse<bool>> UpdateNotificationSettingsAsync(int userId, NotificationSettingsDto settings);
    
    /// <summary>
    /// Lấy danh sách thông báo
    /// </summary>
    Task<ApiResponse<NotificationListResponseDto>> GetNotificationsAsync(int userId, NotificationListQueryDto query);
    
    /// <summary>
    /// Đánh dấu thông báo đã đọc
    /// </summary>
    Task<ApiResponse<bool>> MarkNotificationAsReadAsync(int userId, string notificationId);
    
    /// <summary>
    /// Đánh dấu tất cả thông báo đã đọc
    /// </summary>
    Task<ApiResponse<bool>> MarkAllNotificationsAsReadAsync(int userId);
    
    /// <summary>
    /// Gửi thông báo
    /// </summary>
    Task<ApiResponse<bool>> SendNotificationAsync(int userId, NotificationMessageDto notification);
}
