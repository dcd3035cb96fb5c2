/*
 * String, hex, base 64 and SecureString helpers. Most accept null and return null, an empty string
 * or an empty array for it. Several pairs are inverses: ToHex and HexStringToByteArray,
 * ToHexString and FromHexString, and ToSecureString and FromSecureString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Daldevel.Utils
{
    public static class StringUtils
    {
        private const string Indentation = "    ";

        public static SecureString EmptySecureString
        {
            get
            {
                // Each get builds a new read-only instance, so callers never share one and can't
                // change it.
                var empty = new SecureString();
                empty.MakeReadOnly();
                return empty;
            }
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty(SecureString value)
        {
            return value == null || value.Length == 0;
        }

        public static string NullToEmpty(this string value)
        {
            return value ?? string.Empty;
        }

        public static string ToNotNullOrEmpty(string value, string defaultValue)
        {
            // Only null and "" are replaced; whitespace such as " " is kept.
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public static bool AreCaseInsensitiveEquals(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsGuid(string value)
        {
            return Guid.TryParse(value, out _);
        }

        public static bool IsHttp(string value)
        {
            return value != null
                && (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
        }

        public static string Concat(IEnumerable<string> values, string separator)
        {
            return values == null ? string.Empty : string.Join(separator, values);
        }

        public static string[] SplitLines(string value)
        {
            // "\r\n" is listed first so a Windows line end splits once, not twice. A trailing line
            // end leaves an empty last element, so "a\n" gives "a" and "".
            return string.IsNullOrEmpty(value) ? new string[0] : value.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        }

        // Removes one leading occurrence of prefix (case insensitive).
        public static string TrimStart(string value, string prefix)
        {
            if (value == null || string.IsNullOrEmpty(prefix))
            {
                return value;
            }

            // Only one occurrence is removed: "aab" with prefix "a" gives "ab".
            return value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? value.Substring(prefix.Length) : value;
        }

        // Menu captions such as "Settings..." without their trailing dots.
        public static string TrimDots(this string value)
        {
            // Dots and the ellipsis character go first, then any white space they leave behind:
            // "Open …" gives "Open".
            return value?.TrimEnd('.', '\u2026').TrimEnd();
        }

        // Folder paths (groups) use a backslash separator.
        public static string EnsureTraillingSlash(this string value)
        {
            // Null becomes empty, and a value already ending in either slash is left alone.
            // Otherwise a backslash is added, so "A\B" gives "A\B\".
            if (string.IsNullOrEmpty(value) || value.EndsWith("\\") || value.EndsWith("/"))
            {
                return value ?? string.Empty;
            }

            return value + "\\";
        }

        public static string RemoveTraillingSlash(string value)
        {
            // Every trailing slash of either kind is removed: "A\\" gives "A" and "\" gives "".
            return value?.TrimEnd('\\', '/');
        }

        public static string RemoveQuotes(string value)
        {
            if (value == null)
            {
                return null;
            }

            string trimmed = value.Trim();
            // The value is trimmed first, then one pair of outer quotes is removed, so  "a b"
            // with spaces around gives a b. A lone quote has length 1 and stays.
            return trimmed.Length >= 2 && trimmed[0] == '"' && trimmed[trimmed.Length - 1] == '"' ? trimmed.Substring(1, trimmed.Length - 2) : trimmed;
        }

        // Puts double quotes around the value when it holds white space (always when force is set).
        public static string EnsureQuote(string value, bool force)
        {
            // Empty values and values already in quotes come back unchanged, even with force set.
            if (string.IsNullOrEmpty(value) || (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"'))
            {
                return value;
            }

            return force || value.Any(char.IsWhiteSpace) ? "\"" + value + "\"" : value;
        }

        public static string ReplaceEnterForWeb(this string value)
        {
            // "\r\n" is replaced first so a Windows line end becomes one <br/>, not two.
            return value?.Replace("\r\n", "<br/>").Replace("\n", "<br/>").Replace("\r", "<br/>");
        }

        public static string XmlEncode(string value)
        {
            // SecurityElement.Escape replaces <, >, &, " and ' with entities; null gives empty.
            return value == null ? string.Empty : SecurityElement.Escape(value);
        }

        public static bool ContainsInvalidXmlChar(this string value)
        {
            if (value == null)
            {
                return false;
            }

            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // A valid surrogate pair is skipped as one character, since IsXmlChar would reject
                // each half alone; a lone half falls through and counts as invalid.
                if (char.IsHighSurrogate(c) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
                {
                    i++;
                }
                else if (!XmlConvert.IsXmlChar(c))
                {
                    return true;
                }
            }

            return false;
        }

        public static string RemoveBOM(this string value)
        {
            // Only one leading U+FEFF is removed.
            return value != null && value.Length > 0 && value[0] == '\uFEFF' ? value.Substring(1) : value;
        }

        public static string RemoveDiacritics(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var builder = new StringBuilder(value.Length);
            // FormD splits an accented letter into its base letter and combining marks. Dropping
            // the marks and recomposing turns "café" into "cafe". Letters with no decomposition,
            // such as "ø", stay.
            foreach (char c in value.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    builder.Append(c);
                }
            }

            return builder.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string ReduceWhitespace(string value)
        {
            // Each run of white space, line breaks included, becomes one space. The ends are not
            // trimmed, so " a\n\tb" gives " a b".
            return value == null ? null : Regex.Replace(value, @"\s+", " ");
        }

        // Profiler lines: the (formatted) message, indented under its heading.
        public static string IndentMessage(this string message, params object[] args)
        {
            // Without args the message is taken literally, so braces need no escaping. With args
            // it is formatted in the invariant culture, and a null message formats as empty.
            string text = args == null || args.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message ?? string.Empty, args);
            return Indentation + text;
        }

        // Stable 32-bit hash (FNV-1a over the UTF-16 code units), the same on every run and machine.
        public static int GetHashCode32(string value)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in value ?? string.Empty)
                {
                    // Each character feeds its low byte, then its high byte, and unchecked lets
                    // the multiplication wrap. Null or empty input returns the starting value
                    // 2166136261, which is -2128831035 as an int.
                    hash = (hash ^ (byte)c) * 16777619;
                    hash = (hash ^ (byte)(c >> 8)) * 16777619;
                }

                // The cast reinterprets the bits, so results can be negative.
                return (int)hash;
            }
        }

        public static byte[] ToBytes(string value)
        {
            return Encoding.UTF8.GetBytes(value ?? string.Empty);
        }

        public static string EncodeBase64(byte[] data)
        {
            return data == null ? null : Convert.ToBase64String(data);
        }

        public static byte[] DecodeBase64(string value)
        {
            // Null or empty gives an empty array; text that is not base 64 makes Convert throw
            // FormatException.
            return string.IsNullOrEmpty(value) ? new byte[0] : Convert.FromBase64String(value);
        }

        public static string ToHex(this byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }

            var builder = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                // Two lower-case digits per byte: {0x0A, 0xFF} gives "0aff".
                builder.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        public static string ByteArrayToHexString(this byte[] data)
        {
            return ToHex(data);
        }

        public static byte[] HexStringToByteArray(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return new byte[0];
            }

            // Odd lengths are rejected before any parsing. Each pair is then parsed as one byte
            // with either case accepted, so "0aFF" gives {0x0A, 0xFF}.
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("A hexadecimal string needs an even number of digits.");
            }

            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return bytes;
        }

        // A Guid as the hex string of its bytes (Guid.ToByteArray order), and back.
        public static string ToHexString(this Guid value)
        {
            // Guid.ToByteArray stores the first three fields little-endian, so this text differs
            // from Guid.ToString in the order of the first eight bytes.
            return ToHex(value.ToByteArray());
        }

        public static Guid FromHexString(string hex)
        {
            // Guid(byte[]) needs exactly 16 bytes, so only 32 hex digits are accepted and other
            // lengths throw.
            return new Guid(HexStringToByteArray(hex));
        }

        public static SecureString ToSecureString(this string value)
        {
            var secure = new SecureString();
            foreach (char c in value ?? string.Empty)
            {
                secure.AppendChar(c);
            }

            // Made read-only so nothing more can be appended; null input gives an empty
            // SecureString.
            secure.MakeReadOnly();
            return secure;
        }

        public static string FromSecureString(this SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            IntPtr pointer = IntPtr.Zero;
            try
            {
                // The characters are copied into unmanaged memory and read back by length. The
                // finally block zeroes and frees that memory even when reading fails.
                pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(pointer, value.Length);
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(pointer);
                }
            }
        }

        public static string SecureStringToString(SecureString value)
        {
            return FromSecureString(value);
        }

        // "https://host/path" with the port put after the host when it has none.
        public static string AddPortToHost(this string url, int port)
        {
            // Nothing is added when the port is zero or negative.
            if (string.IsNullOrEmpty(url) || port <= 0)
            {
                return url;
            }

            Match match = Regex.Match(url, @"^(?<scheme>[A-Za-z][\w+.-]*://)?(?<host>\[[^\]]+\]|[^/:?#]+)(?<port>:\d+)?(?<rest>.*)$");
            if (!match.Success || match.Groups["port"].Success)
            {
                return url;
            }

            return match.Groups["scheme"].Value + match.Groups["host"].Value + ":" + port.ToString(CultureInfo.InvariantCulture) + match.Groups["rest"].Value;
        }
    }
}
