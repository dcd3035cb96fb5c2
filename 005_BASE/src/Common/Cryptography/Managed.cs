/*
 * Builds and opens the blobs described above; each public method writes or checks a Utils header,
 * and the asymmetric and password formats wrap a complete symmetric blob. Encrypt and Decrypt are
 * the core, and the key, Base64 and UTF-8 variants only convert inputs and outputs around them.
 * EncryptAsymmetric and the password methods call them with a random or PBKDF2-derived 32-byte
 * key. The caller's key is never used directly: DeriveKey turns it into separate AES and MAC keys
 * bound to the header's version, so Decrypt reads that version before checking the tag. Malformed
 * blobs and wrong keys are reported with DaldevelCryptoException, while VerifyPassword answers
 * false instead.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Cryptography
{
    // Encryption helpers on System.Security.Cryptography.
    // Symmetric blob: header | IV (16) | AES-256-CBC ciphertext | HMAC-SHA256 (32) over header, IV, ciphertext and AAD.
    // Asymmetric blob: header | ushort length | RSA-OAEP wrapped 32-byte key | symmetric blob made with that key.
    // Password blob: header | salt (16) | symmetric blob made with the PBKDF2-SHA256 key of the password.
    public static class Managed
    {
        /// <summary>
        /// Sub type values only mean something together with the data type: 1 and 2 tell symmetric
        /// from asymmetric ciphertexts, and separately private from public key blobs.
        /// </summary>
        private const ushort SymmetricSubType = 1;
        private const ushort AsymmetricSubType = 2;
        private const ushort PrivateKeySubType = 1;
        private const ushort PublicKeySubType = 2;
        /// <summary>
        /// The IV matches the AES block size and the tag is the full HMAC-SHA256 output.
        /// </summary>
        private const int IvSize = 16;
        private const int TagSize = 32;
        private const int SaltSize = 16;
        /// <summary>
        /// A 2048-bit RSA key wraps the 32-byte data key into 256 bytes, which fits the ushort
        /// length prefix of the asymmetric blob.
        /// </summary>
        private const int RsaKeySize = 2048;

        /// <summary>
        /// Fills a new array from the cryptographic random generator; also used for IVs and salts.
        /// </summary>
        public static byte[] GenerateKey(int length)
        {
            var key = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }

            return key;
        }

        /// <summary>
        /// Each key is an 8-byte header (type Key, public or private sub type, version 1) followed
        /// by the CSP blob; ImportKey checks the sub type so a public key is refused where a
        /// private one is needed.
        /// </summary>
        public static KeyPair GenerateKeyPair()
        {
            using (var rsa = new RSACryptoServiceProvider(RsaKeySize))
            {
                // The key is not kept in a key container; only the exported blobs hold it.
                rsa.PersistKeyInCsp = false;
                return new KeyPair(
                    Concat(Utils.MakeHeader(DataType.Key, PublicKeySubType, 1), rsa.ExportCspBlob(false)),
                    Concat(Utils.MakeHeader(DataType.Key, PrivateKeySubType, 1), rsa.ExportCspBlob(true)));
            }
        }

        /// <summary>
        /// Result is 8 header + 16 IV + ciphertext + 32 tag; e.g. 20 bytes of data pad to 32 bytes
        /// of CBC output (PKCS7 adds 1 to 16 bytes), giving 88 bytes.
        /// </summary>
        public static byte[] Encrypt(byte[] data, byte[] key, byte[] aad = null, CipherVersion version = CipherVersion.Latest)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            CheckKey(key);
            // Latest is resolved here so the header records a concrete version number, which
            // Decrypt later uses to derive the same keys.
            ushort v = (ushort)(version == CipherVersion.Latest ? CipherVersion.Version2 : version);
            byte[] header = Utils.MakeHeader(DataType.Ciphertext, SymmetricSubType, v);
            // A new random IV per call makes two encryptions of the same data differ.
            byte[] iv = GenerateKey(IvSize);
            byte[] ciphertext;
            using (var aes = CreateAes(DeriveKey(key, "enc", v), iv))
            using (var encryptor = aes.CreateEncryptor())
            {
                ciphertext = encryptor.TransformFinalBlock(data, 0, data.Length);
            }

            byte[] body = Concat(header, iv, ciphertext);
            // The tag covers header, IV and ciphertext, then the AAD, so a changed version or IV
            // is detected too; the AAD is not stored, so Decrypt must be given the same bytes.
            return Concat(body, Tag(DeriveKey(key, "mac", v), body, aad));
        }

        public static byte[] Decrypt(byte[] data, byte[] key, byte[] aad = null)
        {
            // The minimum of 8 + 16 + 32 = 56 bytes keeps the slices below in range.
            if (!Utils.ValidateHeader(data, DataType.Ciphertext) || Utils.SubType(data) != SymmetricSubType || data.Length < Utils.HeaderSize + IvSize + TagSize)
            {
                throw new DaldevelCryptoException("The data is not a ciphertext.");
            }

            CheckKey(key);
            // The version read from the header selects the derived keys, so blobs of either
            // version open with the same caller key.
            ushort v = Utils.Version(data);
            int bodyLength = data.Length - TagSize;
            byte[] body = Slice(data, 0, bodyLength);
            // The tag is checked before decrypting; a wrong key gives a different MAC key and
            // fails here, so altered data never reaches the AES decryptor.
            if (!FixedTimeEquals(Tag(DeriveKey(key, "mac", v), body, aad), Slice(data, bodyLength, TagSize)))
            {
                throw new DaldevelCryptoException("The key is wrong or the data was altered.");
            }

            try
            {
                using (var aes = CreateAes(DeriveKey(key, "enc", v), Slice(data, Utils.HeaderSize, IvSize)))
                using (var decryptor = aes.CreateDecryptor())
                {
                    int offset = Utils.HeaderSize + IvSize;
                    // Decrypts only the bytes between the IV and the tag.
                    return decryptor.TransformFinalBlock(data, offset, bodyLength - offset);
                }
            }
            catch (CryptographicException ex)
            {
                // Padding errors after a matching tag are rewrapped so callers see one exception
                // type.
                throw new DaldevelCryptoException("The data could not be decrypted.", ex);
            }
        }

        public static byte[] EncryptWithKey(byte[] data, byte[] key, byte[] aad = null)
        {
            // Always writes the latest version, since no version is passed on.
            return Encrypt(data, key, aad);
        }

        public static byte[] DecryptWithKey(byte[] data, byte[] key, byte[] aad = null)
        {
            return Decrypt(data, key, aad);
        }

        public static byte[] DecryptWithKey(string base64Data, byte[] key, byte[] aad = null)
        {
            // Text that is not Base64 throws rather than decrypting null.
            return Decrypt(DecodeOrThrow(base64Data), key, aad);
        }

        public static string EncryptWithKeyAsBase64String(string plaintext, byte[] key, byte[] aad = null)
        {
            // Null gives null, but an empty string still produces a full 72-byte blob.
            return plaintext == null ? null : Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(plaintext), key, aad));
        }

        public static string DecryptWithKeyAsUtf8String(string base64Data, byte[] key, byte[] aad = null)
        {
            // Null or empty text gives null, while an encrypted empty string, whose Base64 is not
            // empty, decrypts back to an empty string.
            return string.IsNullOrEmpty(base64Data) ? null : DecryptWithKeyAsUtf8String(DecodeOrThrow(base64Data), key, aad);
        }

        public static string DecryptWithKeyAsUtf8String(byte[] data, byte[] key, byte[] aad = null)
        {
            return data == null ? null : Encoding.UTF8.GetString(Decrypt(data, key, aad));
        }

        public static byte[] EncryptAsymmetric(byte[] data, byte[] publicKey)
        {
            // Hybrid scheme: a random 32-byte key encrypts the data symmetrically and only that
            // key goes through RSA with OAEP padding.
            byte[] dataKey = GenerateKey(32);
            byte[] wrapped;
            using (var rsa = ImportKey(publicKey, PublicKeySubType))
            {
                wrapped = rsa.Encrypt(dataKey, true);
            }

            // The wrapped length is stored because it depends on the RSA key size; the inner blob
            // carries its own header and tag, which DecryptAsymmetric leaves to Decrypt.
            return Concat(Utils.MakeHeader(DataType.Ciphertext, AsymmetricSubType, 1), BitConverter.GetBytes((ushort)wrapped.Length), wrapped, Encrypt(data, dataKey));
        }

        public static byte[] DecryptAsymmetric(byte[] data, byte[] privateKey)
        {
            if (!Utils.ValidateHeader(data, DataType.Ciphertext) || Utils.SubType(data) != AsymmetricSubType || data.Length < Utils.HeaderSize + 2)
            {
                throw new DaldevelCryptoException("The data is not an asymmetric ciphertext.");
            }

            // The length prefix locates the inner symmetric blob: 8 + 2 + 256 = 266 for a 2048-bit
            // key.
            int wrappedLength = BitConverter.ToUInt16(data, Utils.HeaderSize);
            int offset = Utils.HeaderSize + 2 + wrappedLength;
            // This guards only the wrapped-key slice; an inner blob that is too short is refused
            // by Decrypt's own checks.
            if (data.Length < offset)
            {
                throw new DaldevelCryptoException("The asymmetric ciphertext is truncated.");
            }

            byte[] dataKey;
            using (var rsa = ImportKey(privateKey, PrivateKeySubType))
            {
                try
                {
                    dataKey = rsa.Decrypt(Slice(data, Utils.HeaderSize + 2, wrappedLength), true);
                }
                catch (CryptographicException ex)
                {
                    // A private key that does not belong to the public key fails the OAEP unwrap
                    // and is reported as a mismatch.
                    throw new DaldevelCryptoException("The private key does not match.", ex);
                }
            }

            return Decrypt(Slice(data, offset, data.Length - offset), dataKey);
        }

        /// <summary>
        /// Blob is an 8-byte ProtectedString header, a 16-byte salt, then a full symmetric blob
        /// keyed by PBKDF2 of the password and salt; the iteration count is not stored, so
        /// decryption must be given the same number.
        /// </summary>
        public static string EncryptWithPasswordAsBase64String(string plaintext, string password, uint iterations = 10000, CipherVersion version = CipherVersion.Latest)
        {
            if (plaintext == null)
            {
                return null;
            }

            // A new salt per call gives a new key each time, even for the same password.
            byte[] salt = GenerateKey(SaltSize);
            byte[] inner = Encrypt(Encoding.UTF8.GetBytes(plaintext), Pbkdf2(password, salt, iterations), null, version);
            return Convert.ToBase64String(Concat(Utils.MakeHeader(DataType.ProtectedString, SymmetricSubType, 1), salt, inner));
        }

        public static string DecryptWithPasswordAsUtf8String(string ciphertext, string password, uint iterations = 10000)
        {
            if (string.IsNullOrEmpty(ciphertext))
            {
                // Null or empty input comes back as given.
                return ciphertext;
            }

            byte[] data = DecodeOrThrow(ciphertext);
            if (!Utils.ValidateHeader(data, DataType.ProtectedString) || data.Length < Utils.HeaderSize + SaltSize)
            {
                throw new DaldevelCryptoException("The data is not a protected string.");
            }

            // A wrong password or iteration count yields a different key and fails in Decrypt's
            // tag check.
            byte[] key = Pbkdf2(password, Slice(data, Utils.HeaderSize, SaltSize), iterations);
            int offset = Utils.HeaderSize + SaltSize;
            return Encoding.UTF8.GetString(Decrypt(Slice(data, offset, data.Length - offset), key));
        }

        // Hash blob: header | uint iterations | salt (16) | PBKDF2-SHA256 (32).
        public static byte[] HashPassword(byte[] password, uint iterations = 10000)
        {
            // Layout is 8 header + 4 iterations + 16 salt + 32 hash = 60 bytes; storing the count
            // lets VerifyPassword rehash with the count used when hashing.
            byte[] salt = GenerateKey(SaltSize);
            return Concat(Utils.MakeHeader(DataType.PasswordHash, 1, 1), BitConverter.GetBytes(iterations), salt, Pbkdf2(password, salt, iterations));
        }

        public static bool VerifyPassword(byte[] password, byte[] hash)
        {
            // The salt starts after the header and the 4-byte iteration count, at offset 12.
            const int saltOffset = Utils.HeaderSize + 4;
            // Malformed input gives false rather than an exception, and the length must be exactly
            // 60.
            if (password == null || !Utils.ValidateHeader(hash, DataType.PasswordHash) || hash.Length != saltOffset + SaltSize + 32)
            {
                return false;
            }

            uint iterations = BitConverter.ToUInt32(hash, Utils.HeaderSize);
            byte[] expected = Slice(hash, saltOffset + SaltSize, 32);
            // Rehashes the candidate with the stored salt and count and compares without stopping
            // at the first difference.
            return FixedTimeEquals(expected, Pbkdf2(password, Slice(hash, saltOffset, SaltSize), iterations));
        }

        private static byte[] Pbkdf2(string password, byte[] salt, uint iterations)
        {
            // A null password is hashed as the empty string.
            return Pbkdf2(Encoding.UTF8.GetBytes(password ?? string.Empty), salt, iterations);
        }

        private static byte[] Pbkdf2(byte[] password, byte[] salt, uint iterations)
        {
            // A count of zero is raised to 1, since Rfc2898DeriveBytes refuses counts below 1.
            using (var kdf = new Rfc2898DeriveBytes(password, salt, (int)Math.Max(1, iterations), HashAlgorithmName.SHA256))
            {
                // 32 bytes, the size of an AES-256 key.
                return kdf.GetBytes(32);
            }
        }

        private static RSACryptoServiceProvider ImportKey(byte[] key, ushort subType)
        {
            // Checks the header is a Key of the expected sub type before stripping its 8 bytes.
            if (!Utils.ValidateHeader(key, DataType.Key) || Utils.SubType(key) != subType)
            {
                throw new DaldevelCryptoException(subType == PrivateKeySubType ? "The data is not a private key." : "The data is not a public key.");
            }

            var rsa = new RSACryptoServiceProvider();
            rsa.PersistKeyInCsp = false;
            try
            {
                rsa.ImportCspBlob(Slice(key, Utils.HeaderSize, key.Length - Utils.HeaderSize));
            }
            catch (CryptographicException ex)
            {
                // The provider is disposed here because on failure it never reaches the caller.
                rsa.Dispose();
                throw new DaldevelCryptoException("The key is damaged.", ex);
            }

            return rsa;
        }

        private static Aes CreateAes(byte[] key, byte[] iv)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            aes.IV = iv;
            return aes;
        }

        /// <summary>
        /// HMAC-SHA256 of the caller key over a label naming purpose and version gives independent
        /// 32-byte keys for AES and for the tag; e.g. purpose enc at version 2 uses the label
        /// ending in enc/v2. HMAC takes keys of any length, so any non-empty caller key works.
        /// </summary>
        private static byte[] DeriveKey(byte[] key, string purpose, ushort version)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(Encoding.ASCII.GetBytes("Daldevel.Cryptography/" + purpose + "/v" + version));
            }
        }

        private static byte[] Tag(byte[] macKey, byte[] body, byte[] aad)
        {
            using (var hmac = new HMACSHA256(macKey))
            {
                // A null AAD hashes the body alone, which gives the same tag as an empty AAD.
                return hmac.ComputeHash(aad == null ? body : Concat(body, aad));
            }
        }

        private static void CheckKey(byte[] key)
        {
            // Only null or empty keys are refused; other lengths pass because DeriveKey maps them
            // to 32 bytes.
            if (key == null || key.Length == 0)
            {
                throw new DaldevelCryptoException("The key is empty.");
            }
        }

        private static byte[] DecodeOrThrow(string base64Data)
        {
            // Turns the null that Utils returns for invalid Base64 into an exception.
            return Utils.DecodeFromBase64(base64Data) ?? throw new DaldevelCryptoException("The data is not base 64.");
        }

        private static bool FixedTimeEquals(byte[] a, byte[] b)
        {
            // Only the length check exits early; tag and hash lengths are fixed, so it does not
            // depend on content.
            if (a.Length != b.Length)
            {
                return false;
            }

            int diff = 0;
            for (int i = 0; i < a.Length; i++)
            {
                // ORs the XOR of every pair, so the loop runs the full length wherever the bytes
                // differ.
                diff |= a[i] ^ b[i];
            }

            return diff == 0;
        }

        /// <summary>
        /// Callers check lengths first; BlockCopy throws on a range outside the array.
        /// </summary>
        private static byte[] Slice(byte[] data, int offset, int count)
        {
            var result = new byte[count];
            Buffer.BlockCopy(data, offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// Joins the parts in order into one new array.
        /// </summary>
        private static byte[] Concat(params byte[][] parts)
        {
            using (var stream = new MemoryStream())
            {
                foreach (byte[] part in parts)
                {
                    stream.Write(part, 0, part.Length);
                }

                return stream.ToArray();
            }
        }
    }
}
