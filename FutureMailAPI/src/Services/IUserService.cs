/*
 * Declares the asynchronous user account operations: registration, login returning an
 * AuthResponseDto, lookup by id, username, email or either one, profile update and password
 * change, all wrapped in ApiResponse.
 */
using FutureMailAPI.DTOs;

namespace FutureMailAPI.Services;

public interface IUserService
{
    Task<ApiResponse<UserResponseDto>> RegisterAsync(UserRegisterDto registerDto);
    Task<ApiResponse<AuthResponseDto>> LoginAsync(UserLoginDto loginDto);
    Task<ApiResponse<UserResponseDto>> GetUserByIdAsync(int userId);
    Task<ApiResponse<UserResponseDto>> GetUserByUsernameAsync(string username);
    Task<ApiResponse<UserResponseDto>> GetUserByEmailAsync(string email);
    Task<ApiResponse<UserResponseDto>> GetUserByUsernameOrEmailAsync(string usernameOrEmail);
    Task<ApiResponse<UserResponseDto>> UpdateUserAsync(int userId, UserUpdateDto updateDto);
    Task<ApiResponse<bool>> ChangePasswordAsync(int userId, ChangePasswordDto changePasswordDto);
    /// <summary>
    /// Takes the same UserRegisterDto as RegisterAsync, and both return a UserResponseDto.
    /// </summary>
    Task<ApiResponse<UserResponseDto>> CreateUserAsync(UserRegisterDto registerDto);
}
