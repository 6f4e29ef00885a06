/*
 * Handles account operations over the Users set: registration, credential checks, lookups, profile
 * edits and password changes. Each result is wrapped in an ApiResponse with a message. Passwords
 * are stored as a separate salt and hash made by GenerateSalt and the two-argument HashPassword,
 * and checked by the three-argument VerifyPassword, so these calls must stay in step. Lookups go
 * through FindOneAsync, which turns a missing row into the failure response. Every user handed
 * back passes through MapToUserResponseDto, and each write saves at once on the injected context.
 */
using FutureMailAPI.Data;
using FutureMailAPI.DTOs;
using FutureMailAPI.Helpers;
using FutureMailAPI.Models;
using Microsoft.EntityFrameworkCore;

namespace FutureMailAPI.Services
{
    /// <summary>
    /// 用户服务；查无此人时返回失败的 ApiResponse
    /// </summary>
    public class UserService : IUserService
    {
        private readonly FutureMailDbContext _context;
        private readonly IPasswordHelper _passwordHelper;

        public UserService(FutureMailDbContext context, IPasswordHelper passwordHelper)
        {
            _context = context;
            _passwordHelper = passwordHelper;
        }

        public Task<ApiResponse<UserResponseDto>> RegisterAsync(UserRegisterDto registerDto)
        {
            // Registration delegates entirely to CreateUserAsync.
            return CreateUserAsync(registerDto);
        }

        /// <summary>
        /// 校验账号密码并返回用户；令牌由 AuthService 生成
        /// </summary>
        public async Task<ApiResponse<AuthResponseDto>> LoginAsync(UserLoginDto loginDto)
        {
            // The single text is matched against both Username and Email. If one user's name
            // equals another's email, FirstOrDefault takes whichever row the database returns
            // first, since no order is given.
            var user = await FindByUsernameOrEmail(loginDto.UsernameOrEmail).FirstOrDefaultAsync();
            // An unknown user and a wrong password give the same message, so the reply does not
            // say which part failed.
            if (user == null || !_passwordHelper.VerifyPassword(loginDto.Password, user.PasswordHash, user.Salt))
            {
                return ApiResponse<AuthResponseDto>.ErrorResult("用户名或密码错误");
            }

            return ApiResponse<AuthResponseDto>.SuccessResult(new AuthResponseDto { User = MapToUserResponseDto(user) }, "登录成功");
        }

        public Task<ApiResponse<UserResponseDto>> GetUserByIdAsync(int userId)
        {
            return FindOneAsync(_context.Users.Where(u => u.Id == userId));
        }

        public Task<ApiResponse<UserResponseDto>> GetUserByUsernameAsync(string username)
        {
            return FindOneAsync(_context.Users.Where(u => u.Username == username));
        }

        public Task<ApiResponse<UserResponseDto>> GetUserByEmailAsync(string email)
        {
            return FindOneAsync(_context.Users.Where(u => u.Email == email));
        }

        public Task<ApiResponse<UserResponseDto>> GetUserByUsernameOrEmailAsync(string usernameOrEmail)
        {
            return FindOneAsync(FindByUsernameOrEmail(usernameOrEmail));
        }

        public async Task<ApiResponse<UserResponseDto>> UpdateUserAsync(int userId, UserUpdateDto updateDto)
        {
            // FindAsync looks up by primary key and returns an entity the context already tracks
            // without running a query.
            var user = await _context.Users.FindAsync(userId);
            if (user == null)
            {
                return ApiResponse<UserResponseDto>.ErrorResult("用户不存在");
            }

            // Null means leave the field unchanged; an empty string is written as given and clears
            // it.
            if (updateDto.Nickname != null) user.Nickname = updateDto.Nickname;
            if (updateDto.Avatar != null) user.Avatar = updateDto.Avatar;
            await _context.SaveChangesAsync();

            return ApiResponse<UserResponseDto>.SuccessResult(MapToUserResponseDto(user), "用户信息更新成功");
        }

        public async Task<ApiResponse<bool>> ChangePasswordAsync(int userId, ChangePasswordDto changePasswordDto)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null)
            {
                return ApiResponse<bool>.ErrorResult("用户不存在");
            }

            if (!_passwordHelper.VerifyPassword(changePasswordDto.CurrentPassword, user.PasswordHash, user.Salt))
            {
                return ApiResponse<bool>.ErrorResult("当前密码错误");
            }

            // A new salt is drawn on every change and the hash is recomputed with it, so once
            // saved the old password no longer verifies.
            user.Salt = _passwordHelper.GenerateSalt();
            user.PasswordHash = _passwordHelper.HashPassword(changePasswordDto.NewPassword, user.Salt);
            await _context.SaveChangesAsync();

            return ApiResponse<bool>.SuccessResult(true, "密码修改成功");
        }

        public async Task<ApiResponse<UserResponseDto>> CreateUserAsync(UserRegisterDto registerDto)
        {
            // The salt is made first because the hash depends on it, and both are stored on the
            // row.
            var salt = _passwordHelper.GenerateSalt();
            var user = new User
            {
                Username = registerDto.Username,
                Email = registerDto.Email,
                Nickname = registerDto.Nickname,
                Salt = salt,
                PasswordHash = _passwordHelper.HashPassword(registerDto.Password, salt)
            };

            _context.Users.Add(user);
            // SaveChangesAsync fills in the generated Id, which the mapped response then carries.
            await _context.SaveChangesAsync();

            return ApiResponse<UserResponseDto>.SuccessResult(MapToUserResponseDto(user), "用户创建成功");
        }

        private IQueryable<User> FindByUsernameOrEmail(string usernameOrEmail)
        {
            // Exact equality on either column; the match is made by the database, not in memory.
            return _context.Users.Where(u => u.Username == usernameOrEmail || u.Email == usernameOrEmail);
        }

        private static async Task<ApiResponse<UserResponseDto>> FindOneAsync(IQueryable<User> query)
        {
            // No matching row gives the failure result, never a null success.
            var user = await query.FirstOrDefaultAsync();
            return user == null
                ? ApiResponse<UserResponseDto>.ErrorResult("用户不存在")
                : ApiResponse<UserResponseDto>.SuccessResult(MapToUserResponseDto(user));
        }

        /// <summary>
        /// 不含密码哈希、盐和刷新令牌
        /// </summary>
        internal static UserResponseDto MapToUserResponseDto(User user)
        {
            // Phone, the scene and background preferences, and the deleted and status fields are
            // not copied either.
            return new UserResponseDto
            {
                Id = user.Id,
                Username = user.Username,
                Email = user.Email,
                Nickname = user.Nickname,
                Avatar = user.Avatar,
                CreatedAt = user.CreatedAt,
                LastLoginAt = user.LastLoginAt
            };
        }
    }
}
