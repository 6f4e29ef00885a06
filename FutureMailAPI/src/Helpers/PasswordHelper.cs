/*
 * Derives salted PBKDF2-SHA256 password hashes and checks them in two shapes: a single "salt.hash"
 * string from the one-argument HashPassword, or a separate hash and salt, both Base64. Every path
 * ends in the two-argument HashPassword, so a stored hash verifies only while the salt bytes,
 * iteration count and output length match those used to make it.
 */
using System.Security.Cryptography;

namespace FutureMailAPI.Helpers
{
    /// <summary>
    /// 密码帮助类：PBKDF2（SHA-256）加盐哈希
    /// </summary>
    public class PasswordHelper : IPasswordHelper
    {
        /// <summary>
        /// Changing any of these three constants makes every stored hash fail to verify.
        /// </summary>
        private const int SaltSize = 16;
        private const int HashSize = 32;
        private const int Iterations = 100_000;

        /// <summary>
        /// 生成新盐，返回 "盐.哈希"，盐随哈希一起保存
        /// </summary>
        public string HashPassword(string password)
        {
            var salt = GenerateSalt();
            return $"{salt}.{HashPassword(password, salt)}";
        }

        /// <summary>
        /// 校验 HashPassword(password) 得出的 "盐.哈希"
        /// </summary>
        public bool VerifyPassword(string password, string hash)
        {
            // Base64 never contains a dot, so a well-formed value splits into exactly two parts;
            // anything else is refused without hashing.
            var parts = hash.Split('.');
            return parts.Length == 2 && VerifyPassword(password, parts[1], parts[0]);
        }

        public bool VerifyPassword(string password, string hash, string salt)
        {
            // FixedTimeEquals returns false for arrays of different lengths. A hash or salt that
            // is not valid Base64 throws FormatException instead of returning false.
            return CryptographicOperations.FixedTimeEquals(
                Convert.FromBase64String(HashPassword(password, salt)),
                Convert.FromBase64String(hash));
        }

        /// <summary>
        /// 同一密码与盐总得出同一哈希（Base64）
        /// </summary>
        public string HashPassword(string password, string salt)
        {
            var hash = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(salt), Iterations, HashAlgorithmName.SHA256, HashSize);
            return Convert.ToBase64String(hash);
        }

        public string GenerateSalt()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(SaltSize));
        }
    }
}
