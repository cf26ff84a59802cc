using System.Security.Cryptography;
using System.Text;

namespace Solvono.Shared.Helpers.PaswordEncryption
{
    // The code stores a user's password as given (registration, sub-admin invites and changes all assign it as is),
    // so checking one is comparing it with the stored value
    public class PasswordConfiguration
    {
        private const string PasswordCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789@#$";

        public bool VerifyPassword(string password, string storedPassword)
        {
            if (password == null || storedPassword == null) return false;
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(password), Encoding.UTF8.GetBytes(storedPassword));
        }

        public string GenerateRandomPassword(int length)
            => new string(Enumerable.Range(0, length).Select(_ => PasswordCharacters[RandomNumberGenerator.GetInt32(PasswordCharacters.Length)]).ToArray());

        public string GenerateRandomOTP(int length)
            => new string(Enumerable.Range(0, length).Select(_ => (char)('0' + RandomNumberGenerator.GetInt32(10))).ToArray());
    }
}
