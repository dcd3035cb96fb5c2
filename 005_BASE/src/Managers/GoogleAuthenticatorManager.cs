using System;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>Google Authenticator (TOTP, RFC 6238) secrets: creation, Base32 form, QR code and code check (see <see cref="OtpHelper"/>).</summary>
    public static class GoogleAuthenticatorManager
    {
        private const string Base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        private const int TimeStep = 30;

        /// <summary>A new random 160-bit secret, as the Base 64 of its bytes.</summary>
        public static string GenerateSecret()
        {
            var secret = new byte[20];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(secret);
            }

            return Convert.ToBase64String(secret);
        }

        /// <summary>The Base32 form (what authenticator applications take) of a secret made by <see cref="GenerateSecret"/>.</summary>
        public static string GetBase32Secret(string rawKey)
        {
            byte[] bytes = Convert.FromBase64String(rawKey ?? string.Empty);
            var result = new StringBuilder((bytes.Length * 8 + 4) / 5);
            int buffer = 0;
            int bits = 0;
            foreach (byte b in bytes)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    result.Append(Base32Alphabet[(buffer >> bits) & 31]);
                }
            }

            if (bits > 0)
            {
                result.Append(Base32Alphabet[(buffer << (5 - bits)) & 31]);
            }

            return result.ToString();
        }

        public static byte[] GetQRCodeImage(string applicationName, string accountName, string secretKey)
        {
            return OtpHelper.GetQRCodeImage(applicationName, accountName, secretKey);
        }

        /// <summary>True when the code is the one of the secret (Base32) for now or for up to <paramref name="window"/> time steps before or after.</summary>
        public static bool IsValid(string secretKey, string code, int window)
        {
            string typed = (code ?? string.Empty).Replace(" ", string.Empty);
            if (typed.Length == 0 || string.IsNullOrWhiteSpace(secretKey))
            {
                return false;
            }

            DateTime now = DateTime.UtcNow;
            for (int step = -Math.Abs(window); step <= Math.Abs(window); step++)
            {
                OTPResult result = OtpHelper.Generate(secretKey, TimeStep, OTPHashAlgorithm.SHA1, OTPCodeSize.Six, now.AddSeconds(step * TimeStep));
                if (result.Status == OTPResultStatus.Success && string.Equals(result.Code, typed, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
