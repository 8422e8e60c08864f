using System;
using System.Security.Cryptography;
using System.Text;

namespace AlvaVel.Helpers
{
    public static class Crypto
    {
        /// <summary>
        /// AES-256-CBC with key and IV taken from SHA-256 of the password, so the same message and
        /// password always give the same Base64 text.
        /// </summary>
        public static string Encrypt(string message, string password)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(password));
            using Aes aes = Aes.Create();
            aes.Key = hash;
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(message), hash.AsSpan(0, 16)));
        }
    }
}
