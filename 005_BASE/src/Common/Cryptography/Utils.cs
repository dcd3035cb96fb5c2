/*
 * Base64, Base64url and UTF-8 conversions, plus the 8-byte header that starts every blob Managed
 * writes. MakeHeader writes four ushort fields; ValidateHeader checks only the signature and data
 * type, and Managed reads the sub type and version with SubType and Version once that check has
 * passed. The conversions return null for null input, so optional values pass through unchanged.
 */
using System;
using System.Text;

namespace Daldevel.Cryptography
{
    public static class Utils
    {
        // Header of every blob made by Managed: signature, data type, sub type, version (little endian ushorts).
        internal const int HeaderSize = 8;
        /// <summary>
        /// Fixed value in the first two bytes; a blob whose first two bytes differ fails
        /// ValidateHeader.
        /// </summary>
        private const ushort Signature = 0x1DDA;

        public static string EncodeToBase64String(byte[] data)
        {
            return data == null ? null : Convert.ToBase64String(data);
        }

        public static string EncodeToBase64UrlString(byte[] data)
        {
            // Base64url drops the padding and replaces '+' and '/' with '-' and '_'; e.g. one byte
            // gives 2 characters instead of 4.
            return data == null ? null : Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        // Returns null when the text is not base 64.
        public static byte[] DecodeFromBase64(string data)
        {
            if (data == null)
            {
                return null;
            }

            try
            {
                return Convert.FromBase64String(data);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static byte[] DecodeFromBase64Url(string data)
        {
            if (data == null)
            {
                return null;
            }

            // Restores the padding removed on encoding: a length of 6 (remainder 2) gets two '='
            // and a remainder of 3 gets one; a remainder of 1 cannot come from valid Base64url and
            // is left to fail in DecodeFromBase64, which returns null.
            string base64 = data.Trim().Replace('-', '+').Replace('_', '/');
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
            }

            return DecodeFromBase64(base64);
        }

        public static string ByteArrayToUtf8String(byte[] data)
        {
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        public static byte[] StringToUtf8ByteArray(string data)
        {
            return data == null ? null : Encoding.UTF8.GetBytes(data);
        }

        public static bool ValidateHeader(byte[] data, DataType dataType)
        {
            // Sub type and version are left to SubType and Version, which read bytes 4 and 6
            // without a length check and so rely on this check having passed first.
            return data != null && data.Length >= HeaderSize && BitConverter.ToUInt16(data, 0) == Signature && BitConverter.ToUInt16(data, 2) == (ushort)dataType;
        }

        public static bool ValidateHeaderFromBase64(string data, DataType dataType)
        {
            return ValidateHeader(DecodeFromBase64(data), dataType);
        }

        internal static byte[] MakeHeader(DataType dataType, ushort subType, ushort version)
        {
            var header = new byte[HeaderSize];
            BitConverter.GetBytes(Signature).CopyTo(header, 0);
            BitConverter.GetBytes((ushort)dataType).CopyTo(header, 2);
            BitConverter.GetBytes(subType).CopyTo(header, 4);
            BitConverter.GetBytes(version).CopyTo(header, 6);
            return header;
        }

        internal static ushort SubType(byte[] data)
        {
            return BitConverter.ToUInt16(data, 4);
        }

        internal static ushort Version(byte[] data)
        {
            return BitConverter.ToUInt16(data, 6);
        }
    }
}
