using System;
using System.Linq;
using System.Security.Cryptography;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>Checks on the keys kept by cryptocurrency cold storage entries.</summary>
    public static class CryptocurrencyManager
    {
        private const string Base58Alphabet = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";

        /// <summary>
        /// True when the text is a private key in Wallet Import Format: Base58Check of a version byte (0x80 main
        /// network, 0xEF test network), the 32-byte key and, for a compressed public key, 0x01.
        /// </summary>
        public static bool IsWIFKey(string key)
        {
            byte[] data = DecodeBase58(key?.Trim());
            if (data == null || (data.Length != 37 && data.Length != 38))
                return false;

            if (data[0] != 0x80 && data[0] != 0xEF)
                return false;

            if (data.Length == 38 && data[33] != 0x01)
                return false;

            byte[] payload = data.Take(data.Length - 4).ToArray();
            byte[] checksum;
            using (var sha = SHA256.Create())
                checksum = sha.ComputeHash(sha.ComputeHash(payload));

            return checksum.Take(4).SequenceEqual(data.Skip(data.Length - 4));
        }

        // Base58 (Bitcoin alphabet) to bytes; null when the text holds another character.
        private static byte[] DecodeBase58(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            // Big-endian base-256 number, multiplied by 58 and added to digit by digit.
            byte[] number = new byte[text.Length];
            int length = 0;
            foreach (char c in text)
            {
                int carry = Base58Alphabet.IndexOf(c);
                if (carry < 0)
                    return null;

                for (int i = 0; i < length; i++)
                {
                    carry += number[number.Length - 1 - i] * 58;
                    number[number.Length - 1 - i] = (byte)(carry & 0xFF);
                    carry >>= 8;
                }

                while (carry > 0)
                {
                    number[number.Length - 1 - length++] = (byte)(carry & 0xFF);
                    carry >>= 8;
                }
            }

            int leadingZeros = text.TakeWhile(c => c == '1').Count();
            byte[] result = new byte[leadingZeros + length];
            Buffer.BlockCopy(number, number.Length - length, result, leadingZeros, length);
            return result;
        }
    }
}
