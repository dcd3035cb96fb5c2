/*
 * Computes time-based one-time codes and the QR code that enrols a Base32 secret. The entry and
 * web overloads only pick where the secret and its settings come from. All of them end in the
 * overload that takes a UTC time, which decodes the key, derives the counter from Unix seconds and
 * the time step, and hands it to ComputeCode. NormalizeKey is shared by decoding, validation and
 * the QR address, so all three accept the same spaced, dashed, padded or lowercase forms.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using QRCoder;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// NoKey means the key is empty or whitespace, or the entry has no secret. InvalidKey means the
    /// key has a character outside the Base32 alphabet or decodes to no whole byte.
    /// </summary>
    public enum OTPResultStatus
    {
        Success = 0,
        NoKey = 1,
        InvalidKey = 2,
    }

    /// <summary>A one-time code and how long it stays valid.</summary>
    public class OTPResult
    {
        public OTPResult(OTPResultStatus status, string code = null, int remainingSeconds = 0)
        {
            this.Status = status;
            // Code is never null; on NoKey and InvalidKey it is empty and RemainingSeconds is 0.
            this.Code = code ?? string.Empty;
            this.RemainingSeconds = remainingSeconds;
        }

        public string Code { get; }

        public int RemainingSeconds { get; }

        public OTPResultStatus Status { get; }
    }

    /// <summary>
    /// Time-based one-time passwords (RFC 6238, as Google Authenticator and the like): the code of a Base32 secret
    /// for the current time step, and the QR code that enrols the secret in an authenticator application.
    /// </summary>
    public static class OtpHelper
    {
        private const string Base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>The current code of a secret.</summary>
        public static OTPResult Generate(string key, int timeStep, OTPHashAlgorithm hashAlgorithm, OTPCodeSize codeSize)
        {
            return Generate(key, timeStep, hashAlgorithm, codeSize, DateTime.UtcNow);
        }

        public static OTPResult Generate(string key, int timeStep, OTPHashAlgorithm hashAlgorithm, OTPCodeSize codeSize, DateTime utcNow)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return new OTPResult(OTPResultStatus.NoKey);
            }

            byte[] secret = DecodeBase32(key);
            if (secret == null || secret.Length == 0)
            {
                return new OTPResult(OTPResultStatus.InvalidKey);
            }

            // A step of zero or less falls back to 30 seconds, which avoids the division by zero
            // below.
            if (timeStep <= 0)
            {
                timeStep = 30;
            }

            // Example: 1,000,000,000 Unix seconds with a 30-second step gives counter 33,333,333
            // and remainder 10, so 20 seconds remain; the remaining value always lies between 1
            // and timeStep.
            long seconds = (long)(utcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            long counter = seconds / timeStep;
            // A code size whose numeric value is zero or less becomes 6 digits; otherwise that
            // value is the digit count.
            int digits = (int)codeSize > 0 ? (int)codeSize : 6;
            string code = ComputeCode(secret, counter, hashAlgorithm, digits);
            return new OTPResult(OTPResultStatus.Success, code, timeStep - (int)(seconds % timeStep));
        }

        /// <summary>The code of a web entry's secret.</summary>
        public static OTPResult Generate(IWebConnection webConnection)
        {
            if (webConnection == null)
            {
                return null;
            }

            return Generate(webConnection.OTPKey, webConnection.OTPTimeStep, webConnection.OTPHashAlgorithm, webConnection.OTPCodeSize);
        }

        /// <summary>
        /// The code of an entry: a one-time password credential, or the secret of its web settings. With
        /// <paramref name="resolveCredential"/>, an entry that uses a credential entry takes that entry's secret.
        /// </summary>
        public static OTPResult Generate(Connection connection, bool resolveCredential)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.ConnectionType == ConnectionType.Credential && !string.IsNullOrEmpty(connection.Credentials.OTPKey))
            {
                var credentials = connection.Credentials;
                return Generate(credentials.OTPKey, credentials.OTPTimeStep, credentials.OTPHashAlgorithm, credentials.OTPCodeSize);
            }

            // The linked credential entry is used only when it exists and is not the entry itself,
            // and passing false means only one link is followed. Its result is returned even when
            // it is NoKey, so the entry's own web settings are then not tried.
            if (resolveCredential && !string.IsNullOrEmpty(connection.CredentialConnectionID))
            {
                var credential = Kernel.ConnectionService.FindConnection(connection.CredentialConnectionID);
                if (credential != null && credential.ID != connection.ID)
                {
                    return Generate(credential, false);
                }
            }

            // Only web browser, data and credential entries have web settings here; every other
            // type ends as NoKey.
            IWebConnection web = null;
            switch (connection.ConnectionType)
            {
                case ConnectionType.WebBrowser:
                    web = connection.Web;
                    break;
                case ConnectionType.DataEntry:
                case ConnectionType.Credential:
                    web = connection.DataEntry;
                    break;
            }

            return web == null || string.IsNullOrEmpty(web.OTPKey) ? new OTPResult(OTPResultStatus.NoKey) : Generate(web);
        }

        /// <summary>A PNG image of the QR code of the secret (an otpauth:// address).</summary>
        public static byte[] GetQRCodeImage(string applicationName, string accountName, string key)
        {
            string issuer = Uri.EscapeDataString(applicationName ?? string.Empty);
            // Issuer and account are escaped separately so the colon between them stays a literal
            // separator; without an application name the label is the account alone and no issuer
            // parameter is added.
            string label = string.IsNullOrEmpty(applicationName) ? Uri.EscapeDataString(accountName ?? string.Empty) : issuer + ":" + Uri.EscapeDataString(accountName ?? string.Empty);
            string address = $"otpauth://totp/{label}?secret={NormalizeKey(key)}" + (string.IsNullOrEmpty(applicationName) ? string.Empty : "&issuer=" + issuer);
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(address, QRCodeGenerator.ECCLevel.M))
            {
                return new PngByteQRCode(data).GetGraphic(6);
            }
        }

        /// <summary>Whether the text is a Base32 secret (spaces and padding allowed).</summary>
        public static bool ValidateBase32(string key)
        {
            // Uses the same normalization as decoding. A single character passes here yet decodes
            // to no whole byte, so Generate reports InvalidKey for it.
            string normalized = NormalizeKey(key);
            if (normalized.Length == 0)
            {
                return false;
            }

            foreach (char c in normalized)
            {
                if (Base32Alphabet.IndexOf(c) < 0)
                {
                    return false;
                }
            }

            return true;
        }

        private static string ComputeCode(byte[] secret, long counter, OTPHashAlgorithm hashAlgorithm, int digits)
        {
            // The counter enters the HMAC as 8 big-endian bytes; BitConverter follows the machine
            // order, hence the reverse on little-endian machines.
            byte[] message = BitConverter.GetBytes(counter);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(message);
            }

            byte[] hash;
            // SHA256 and SHA512 select those HMACs; any other value uses HMAC-SHA1.
            using (HMAC hmac = hashAlgorithm == OTPHashAlgorithm.SHA256 ? new HMACSHA256(secret) : hashAlgorithm == OTPHashAlgorithm.SHA512 ? (HMAC)new HMACSHA512(secret) : new HMACSHA1(secret))
            {
                hash = hmac.ComputeHash(message);
            }

            // The low 4 bits of the last hash byte give an offset of 0 to 15, so the 4 bytes read
            // stay inside even the 20-byte SHA1 hash. Masking with 0x7F clears the sign bit, which
            // keeps the value non-negative.
            int offset = hash[hash.Length - 1] & 0x0F;
            int binary = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            int modulo = 1;
            for (int i = 0; i < digits; i++)
            {
                modulo *= 10;
            }

            // The zero-filled format keeps leading zeros: with 6 digits, a remainder of 4321
            // becomes 004321.
            return (binary % modulo).ToString(new string('0', digits));
        }

        private static byte[] DecodeBase32(string key)
        {
            string normalized = NormalizeKey(key);
            var bytes = new System.Collections.Generic.List<byte>(normalized.Length * 5 / 8);
            int buffer = 0;
            int bits = 0;
            foreach (char c in normalized)
            {
                int value = Base32Alphabet.IndexOf(c);
                if (value < 0)
                {
                    return null;
                }

                // Bits collect in buffer; once 8 or more are held, the top 8 become a byte and
                // only the leftover bits stay. Example: M (12) then Y (24) give 10 bits, the byte
                // 0x66 and 2 leftover zero bits. Bits still left over at the end are dropped.
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    bytes.Add((byte)(buffer >> bits));
                    buffer &= (1 << bits) - 1;
                }
            }

            return bytes.ToArray();
        }

        private static string NormalizeKey(string key)
        {
            var result = new StringBuilder();
            foreach (char c in key ?? string.Empty)
            {
                // Whitespace, dashes and '=' padding are dropped and letters are upper-cased; a
                // null key yields an empty string.
                if (!char.IsWhiteSpace(c) && c != '-' && c != '=')
                {
                    result.Append(char.ToUpperInvariant(c));
                }
            }

            return result.ToString();
        }
    }
}
