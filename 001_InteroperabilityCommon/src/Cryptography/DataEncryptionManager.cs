/*
 * Encrypts and decrypts byte arrays and strings with AES in its default CBC mode with PKCS7
 * padding, always writing the result as a 16-byte IV followed by the cipher text. The password
 * methods add PBKDF2: a random 16-byte salt goes in front, and the 32-byte key is derived from the
 * password and that salt. All public methods funnel into the private Encrypt and Decrypt pair, and
 * every decryption failure surfaces as DecryptionException.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Daldevel.Hub.Interoperability.Cryptography.Exceptions;

namespace Daldevel.Hub.Interoperability.Cryptography
{
    /// <summary>
    /// Encryption of Hub data: AES-256-CBC with a random IV written before the cipher text. The company key comes
    /// from the server encrypted with a key derived from the user's master key (PBKDF2, salt before the data).
    /// </summary>
    public static class DataEncryptionManager
    {
        /// <summary>
        /// Length of the salt prefix; decryption reads exactly this many bytes back, so changing it
        /// makes every stored value unreadable.
        /// </summary>
        private const int SaltSize = 16;
        /// <summary>
        /// Must be the same for encryption and decryption, since another count derives another key
        /// from the same password.
        /// </summary>
        private const int Iterations = 10000;

        public static byte[] DecryptDataWithPassword(string encryptedData, string password)
        {
            byte[] data = Convert.FromBase64String(encryptedData);
            byte[] salt = data.Take(SaltSize).ToArray();
            using (var derive = new Rfc2898DeriveBytes(password ?? string.Empty, salt, Iterations))
            {
                // Example: a 64-byte decoded value splits into 16 bytes of salt and 48 for Decrypt
                // (16 IV, 32 cipher text); a total under 48 bytes fails Decrypt's length check.
                return Decrypt(data.Skip(SaltSize).ToArray(), derive.GetBytes(32));
            }
        }

        public static string EncryptDataWithPassword(byte[] data, string password)
        {
            byte[] salt = RandomBytes(SaltSize);
            using (var derive = new Rfc2898DeriveBytes(password ?? string.Empty, salt, Iterations))
            {
                // Encrypting 20 bytes gives 32 bytes of padded cipher text, plus 16 of IV and 16
                // of salt: 64 bytes, or 88 Base64 characters.
                return Convert.ToBase64String(salt.Concat(Encrypt(data, derive.GetBytes(32), null)).ToArray());
            }
        }

        public static byte[] EncryptFileV2(byte[] file, byte[] key)
        {
            return file == null ? null : Encrypt(file, key, null);
        }

        public static byte[] DecryptFileV2(byte[] file, byte[] key)
        {
            return file == null ? null : Decrypt(file, key);
        }

        public static string EncryptPasswordV2(string password, byte[] key, byte[] iv)
        {
            if (string.IsNullOrEmpty(password))
            {
                return password;
            }

            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(password), key, iv));
        }

        public static string DecryptPasswordV2(string password, byte[] key)
        {
            if (string.IsNullOrEmpty(password))
            {
                return password;
            }

            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(password), key));
        }

        private static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                // A null iv gets a fresh random one; either way the IV is prepended below, which
                // is what lets Decrypt work from the key alone.
                aes.IV = iv ?? RandomBytes(16);
                using (var encryptor = aes.CreateEncryptor())
                {
                    return aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray();
                }
            }
        }

        private static byte[] Decrypt(byte[] data, byte[] key)
        {
            // 32 bytes is the smallest input that can hold the 16-byte IV plus one 16-byte cipher
            // block.
            if (data.Length < 32)
            {
                throw new DecryptionException("The encrypted data is too short.");
            }

            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = data.Take(16).ToArray();
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        return decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                    }
                }
            }
            catch (CryptographicException ex)
            {
                // Only the message is carried over; the original exception is not attached.
                throw new DecryptionException(ex.Message);
            }
        }

        private static byte[] RandomBytes(int size)
        {
            var bytes = new byte[size];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return bytes;
        }
    }
}

namespace Daldevel.Hub.Interoperability.Cryptography.Exceptions
{
    /// <summary>
    /// Thrown by DataEncryptionManager when input is too short or AES decryption raises a
    /// CryptographicException.
    /// </summary>
    public class DecryptionException : Exception
    {
        public DecryptionException(string message) : base(message)
        {
        }
    }
}
