/*
 * Declares password hashing and checking, with and without a separate salt, plus salt generation;
 * implementations decide the formats.
 */
namespace FutureMailAPI.Helpers
{
    /// <summary>
    /// 密码帮助接口
    /// </summary>
    public interface IPasswordHelper
    {
        string HashPassword(string password);

        bool VerifyPassword(string password, string hash);

        bool VerifyPassword(string password, string hash, string salt);

        string HashPassword(string password, string salt);

        string GenerateSalt();
    }
}
