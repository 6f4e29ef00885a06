/*
 * Declares password hashing and verification, both with a separately generated salt and without
 * one.
 */
namespace FutureMailAPI.Helpers;

public interface IPasswordHelper
{
    string HashPassword(string password);
    bool VerifyPassword(string password, string hash);
    bool VerifyPassword(string password, string hash, string salt);
    string HashPassword(string password, string salt);
    string GenerateSalt();
}
