/*
 * Hashes text and bytes as lowercase hexadecimal and encrypts with keys derived from pass phrases
 * by PBKDF2. The Basic methods draw a new 16-byte salt on each call and store it in front of the
 * cipher text, so the same input encrypts differently each time, and decryption reads the salt
 * back. The WithSalt methods hash a given salt value instead and store nothing extra, so both
 * directions need the same salt value. The string overloads wrap the byte ones with UTF-8 text and
 * Base64 cipher text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Daldevel.Cryptography;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Hashes and pass-phrase encryption of stored values. "Basic" encryption derives an AES key from the pass phrase
    /// with a random salt kept in front of the cipher text; "with salt" derives it from the given salt.
    /// </summary>
    public static class EncryptionManager
    {
        /// <summary>
        /// Length of the Basic salt, and so of the prefix that DecryptBasic strips off.
        /// </summary>
        private const int SaltSize = 16;
        private const int Iterations = 1000;

        public static string CalculateMD5(string value)
        {
            return CalculateMD5(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        public static string CalculateMD5(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                // Null data is hashed as an empty array.
                return ToHex(md5.ComputeHash(data ?? new byte[0]));
            }
        }

        /// <summary>A SHA-256 hash of the text, as hexadecimal.</summary>
        public static string CreateHash(string value)
        {
            using (var sha = SHA256.Create())
            {
                return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)));
            }
        }

        public static string DecryptBasic(string cipherText, string passPhrase)
        {
            // Empty input gives an empty string instead of reaching the byte overload, which
            // throws on data of 16 bytes or fewer.
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            return Encoding.UTF8.GetString(DecryptBasic(Convert.FromBase64String(cipherText), passPhrase));
        }

        public static byte[] DecryptBasic(byte[] data, string passPhrase)
        {
            // The data must hold the salt and at least one more byte, so input of exactly 16 bytes
            // is refused.
            if (data == null || data.Length <= SaltSize)
            {
                throw new CryptographicException("The data is not encrypted.");
            }

            // Layout is [salt][cipher]: a 48-byte input splits into a 16-byte salt and a 32-byte
            // cipher.
            byte[] salt = new byte[SaltSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            byte[] cipher = new byte[data.Length - SaltSize];
            Buffer.BlockCopy(data, SaltSize, cipher, 0, cipher.Length);
            return Managed.Decrypt(cipher, DeriveKey(passPhrase, salt));
        }

        public static string DecryptWithSalt(string cipherText, string passPhrase, string saltValue)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            return Encoding.UTF8.GetString(DecryptWithSalt(Convert.FromBase64String(cipherText), passPhrase, saltValue));
        }

        public static byte[] DecryptWithSalt(byte[] cipherText, string passPhrase, string saltValue)
        {
            // Nothing is stripped here; the salt comes only from saltValue.
            return Managed.Decrypt(cipherText, DeriveKey(passPhrase, SaltBytes(saltValue)));
        }

        public static string EncryptBasic(string plainText, string passPhrase)
        {
            return Convert.ToBase64String(EncryptBasic(Encoding.UTF8.GetBytes(plainText ?? string.Empty), passPhrase));
        }

        public static byte[] EncryptBasic(byte[] data, string passPhrase)
        {
            // A fresh random salt on each call; it travels in the output, so decryption needs only
            // the pass phrase.
            byte[] salt = Managed.GenerateKey(SaltSize);
            byte[] cipher = Managed.Encrypt(data ?? new byte[0], DeriveKey(passPhrase, salt));
            // For example, a 32-byte cipher gives a 48-byte result.
            byte[] result = new byte[SaltSize + cipher.Length];
            Buffer.BlockCopy(salt, 0, result, 0, SaltSize);
            Buffer.BlockCopy(cipher, 0, result, SaltSize, cipher.Length);
            return result;
        }

        public static Stream EncryptBasic(Stream plainText, string passPhrase)
        {
            // Reads the input from its current position to its end and returns a new stream at
            // position 0. The input is neither rewound nor disposed.
            using (var buffer = new MemoryStream())
            {
                plainText.CopyTo(buffer);
                return new MemoryStream(EncryptBasic(buffer.ToArray(), passPhrase));
            }
        }

        public static string EncryptWithSalt(string plainText, string passPhrase, string saltValue)
        {
            return Convert.ToBase64String(EncryptWithSalt(Encoding.UTF8.GetBytes(plainText ?? string.Empty), passPhrase, saltValue));
        }

        public static byte[] EncryptWithSalt(byte[] plainText, string passPhrase, string saltValue)
        {
            return Managed.Encrypt(plainText ?? new byte[0], DeriveKey(passPhrase, SaltBytes(saltValue)));
        }

        /// <summary>A new random 256-bit key.</summary>
        public static byte[] GenerateKey()
        {
            return Managed.GenerateKey(32);
        }

        /// <summary>
        /// Reads an object saved by <see cref="SaveObjectToEncryptedFile"/>; the pass phrase is the given name, by
        /// default the file name.
        /// </summary>
        public static T LoadObjectFromEncryptedFile<T>(string fileName, bool createAnInstanceIfNotExists = false, string machineName = null)
        {
            if (!File.Exists(fileName))
            {
                // A missing file gives a new T from its parameterless constructor, or default(T)
                // (null for reference types).
                return createAnInstanceIfNotExists ? Activator.CreateInstance<T>() : default(T);
            }

            // Decrypts only with the pass phrase used when saving, so the machineName passed here
            // must match the one passed there.
            byte[] data = DecryptBasic(File.ReadAllBytes(fileName), FilePassPhrase(fileName, machineName));
            return (T)SerializationManager.LoadObjectFromBytes(data, typeof(T));
        }

        public static void SaveObjectToEncryptedFile(string fileName, object data, string machineName = null)
        {
            byte[] encrypted = EncryptBasic(SerializationManager.SaveObjectToBytes(data), FilePassPhrase(fileName, machineName));
            // GetFullPath gives a bare file name the current directory instead of an empty
            // directory. A missing directory is created, and an existing file is overwritten.
            string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllBytes(fileName, encrypted);
        }

        private static byte[] DeriveKey(string passPhrase, byte[] salt)
        {
            // A null pass phrase counts as empty. Rfc2898DeriveBytes needs a salt of at least 8
            // bytes, which both the 16-byte random salt and the 32-byte hashed salt meet. The 32
            // output bytes form a 256-bit key.
            using (var pbkdf2 = new Rfc2898DeriveBytes(passPhrase ?? string.Empty, salt, Iterations))
            {
                return pbkdf2.GetBytes(32);
            }
        }

        private static string FilePassPhrase(string fileName, string machineName)
        {
            return string.IsNullOrEmpty(machineName) ? Path.GetFileName(fileName) : machineName;
        }

        private static byte[] SaltBytes(string saltValue)
        {
            using (var sha = SHA256.Create())
            {
                // The SHA-256 hash is always 32 bytes, so any salt string makes a salt of valid
                // length. The same pass phrase and salt value always give the same key.
                return sha.ComputeHash(Encoding.UTF8.GetBytes(saltValue ?? string.Empty));
            }
        }

        private static string ToHex(byte[] hash)
        {
            var text = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                // "x2" writes two lowercase digits per byte: 0x0A becomes "0a", and a 32-byte hash
                // becomes 64 characters.
                text.Append(b.ToString("x2"));
            }

            return text.ToString();
        }
    }
}
