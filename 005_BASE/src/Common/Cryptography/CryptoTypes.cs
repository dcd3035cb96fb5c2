/*
 * Shared types of the cryptography helpers: the codes written into each blob's header to say what
 * it holds and which cipher version made it, the exception the helpers raise for bad keys or data,
 * and the pair of RSA key blobs that Managed.GenerateKeyPair returns.
 */
using System;

namespace Daldevel.Cryptography
{
    // Kind of a protected blob, stored in its header (see Utils.ValidateHeader).
    public enum DataType : ushort
    {
        None = 0,
        Key = 1,
        Ciphertext = 2,
        PasswordHash = 3,
        ProtectedString = 4
    }

    public enum CipherVersion : ushort
    {
        /// <summary>
        /// Latest is never written into a blob: Encrypt turns it into Version2 before making the
        /// header.
        /// </summary>
        Latest = 0,
        Version1 = 1,
        Version2 = 2
    }

    public class DaldevelCryptoException : Exception
    {
        public DaldevelCryptoException(string message) : base(message)
        {
        }

        public DaldevelCryptoException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class KeyPair
    {
        public KeyPair(byte[] publicKey, byte[] privateKey)
        {
            this.PublicKey = publicKey;
            this.PrivateKey = privateKey;
        }

        public byte[] PublicKey { get; }

        public byte[] PrivateKey { get; }
    }
}
