using System;
using System.IO;
using System.Security.Cryptography;
using Daldevel.Cryptography;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The application master password: a master key derived from it (PBKDF2) protects the options' data sources,
    /// two-factor keys and personal files. <see cref="Business.Options.Option.EncryptionInfo"/> holds, in base 64:
    /// version (1 byte) | iterations (int) | salt (16) | SHA-256 of the master key (32).
    /// </summary>
    public static class AdvancedEncryptionManager
    {
        private const byte Version = 1;
        private const int HeaderSize = 5;
        private const int SaltSize = 16;
        private const int VerifierSize = 32;

        /// <summary>The master key, known once the master password has been given; null otherwise.</summary>
        public static byte[] Masterkey { get; set; }

        /// <summary>Derives a new master key from the password and records how to check it in the options.</summary>
        public static void GenerateEncryptionInfo(string password, int iterations)
        {
            iterations = Math.Max(1, iterations);
            byte[] salt = Managed.GenerateKey(SaltSize);
            byte[] key = DeriveKey(password, salt, iterations);
            using (var stream = new MemoryStream())
            {
                stream.WriteByte(Version);
                stream.Write(BitConverter.GetBytes(iterations), 0, sizeof(int));
                stream.Write(salt, 0, salt.Length);
                byte[] verifier = Verifier(key);
                stream.Write(verifier, 0, verifier.Length);
                OptionManager.Options.EncryptionInfo = Convert.ToBase64String(stream.ToArray());
            }

            Masterkey = key;
        }

        /// <summary>Checks the password against the options' encryption information; when right, the master key becomes known.</summary>
        public static bool VerifyApplicationPassword(string password)
        {
            string info = OptionManager.Options.EncryptionInfo;
            if (string.IsNullOrEmpty(info))
            {
                return false;
            }

            byte[] data = Convert.FromBase64String(info);
            if (data.Length < HeaderSize + SaltSize + VerifierSize || data[0] != Version)
            {
                return false;
            }

            int iterations = BitConverter.ToInt32(data, 1);
            byte[] salt = new byte[SaltSize];
            Buffer.BlockCopy(data, HeaderSize, salt, 0, SaltSize);
            byte[] key = DeriveKey(password, salt, iterations);
            byte[] verifier = Verifier(key);
            int diff = 0;
            for (int i = 0; i < VerifierSize; i++)
            {
                diff |= verifier[i] ^ data[HeaderSize + SaltSize + i];
            }

            if (diff != 0)
            {
                return false;
            }

            Masterkey = key;
            return true;
        }

        /// <summary>Decrypts data protected with the password itself (the format before the master key); null when the password is wrong.</summary>
        public static string LocalDecryptWithPassword(string data, string password)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            try
            {
                return EncryptionManager.DecryptBasic(data, password);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is DaldevelCryptoException)
            {
                return null;
            }
        }

        public static string EncryptWithMasterkey(string plainText)
        {
            if (plainText == null || Masterkey == null)
            {
                return null;
            }

            return Managed.EncryptWithKeyAsBase64String(plainText, Masterkey);
        }

        /// <summary>The plain text, or null when there is no master key or it does not match.</summary>
        public static string DecryptWithMasterkey(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText) || Masterkey == null)
            {
                return null;
            }

            try
            {
                return Managed.DecryptWithKeyAsUtf8String(cipherText, Masterkey);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is DaldevelCryptoException)
            {
                return null;
            }
        }

        private static byte[] DeriveKey(string password, byte[] salt, int iterations)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password ?? string.Empty, salt, iterations))
            {
                return pbkdf2.GetBytes(32);
            }
        }

        private static byte[] Verifier(byte[] key)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(key);
            }
        }
    }
}
