/*
 * Small static helpers grouped by subject; most return an empty, null or default result for null
 * input instead of throwing. NetworkUtils fetches its text through StreamUtils.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Daldevel.Utils
{
    public static class HtmlUtils
    {
        public static string UrlDecode(string value)
        {
            return WebUtility.UrlDecode(value);
        }
    }

    public static class DateUtils
    {
        public static DateTime ConvertLocalTimeToUtc(DateTime value)
        {
            // Utc values are kept; Local and Unspecified values are both read as local time and
            // converted.
            return value.Kind == DateTimeKind.Utc ? value : DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime();
        }

        public static DateTime? ConvertLocalTimeToUtc(DateTime? value)
        {
            return value.HasValue ? ConvertLocalTimeToUtc(value.Value) : (DateTime?)null;
        }
    }

    public static class EncryptionUtils
    {
        // Hex SHA-256 of the UTF-8 text (empty text for null).
        public static string CreateSHAHash(string value)
        {
            using (var sha = SHA256.Create())
            {
                // The digest is 32 bytes, so the result is 64 lower-case hex digits from ToHex.
                return sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)).ToHex();
            }
        }
    }

    public static class MapObjectUtils
    {
        // Copies every readable public property of source onto the writable property of the same name and type of target.
        public static void Map(object source, object target)
        {
            if (source == null || target == null)
            {
                return;
            }

            foreach (PropertyInfo property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Write-only and indexed properties are skipped, since they can't be read without
                // arguments.
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                PropertyInfo targetProperty = target.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                // The target property must have the same name in the same case, be settable and
                // accept the source type. An int source fills an object target, but a long source
                // never fills an int target.
                if (targetProperty != null && targetProperty.CanWrite && targetProperty.GetIndexParameters().Length == 0
                    && targetProperty.PropertyType.IsAssignableFrom(property.PropertyType))
                {
                    targetProperty.SetValue(target, property.GetValue(source));
                }
            }
        }
    }

    public static class NetworkUtils
    {
        /// <summary>
        /// The lookup service must answer with the bare address as text.
        /// </summary>
        public static string PublicIPAddressServiceUrl { get; set; } = "https://api.ipify.org";

        // The public IP address as the lookup service reports it, empty when it can't be reached.
        public static string GetPublicIPAddress()
        {
            try
            {
                string text = StreamUtils.ReadFileContentFromWeb(PublicIPAddressServiceUrl)?.Trim();
                // Anything that does not parse as an IP address, such as an error page, becomes
                // empty; a failed or timed-out request throws and is caught below.
                return IPAddress.TryParse(text, out _) ? text : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    public static class ReflectionUtils
    {
        // The name of the method behind a delegate; for a lambda, the name of the method that holds it.
        public static string ExtractDelegateMethodName(Delegate action)
        {
            if (action == null)
            {
                return string.Empty;
            }

            string name = action.Method.Name;
            // A name of the form "<Owner>..." yields Owner, so "<Load>x" gives "Load". A name with
            // no brackets, or with an empty pair, is returned whole.
            Match lambda = Regex.Match(name, @"^<(?<owner>[^>]*)>");
            return lambda.Success && lambda.Groups["owner"].Length > 0 ? lambda.Groups["owner"].Value : name;
        }
    }

    public static class StreamUtils
    {
        public static string ReadFileContentFromWeb(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // Timeout bounds the wait for the response and ReadWriteTimeout bounds each read, both
            // at 5 seconds; a non-success HTTP status makes GetResponse throw.
            request.Timeout = 5000;
            request.ReadWriteTimeout = 5000;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public static class ValidationUtils
    {
        public static bool IsValidFileName(string fileName)
        {
            // The platform's invalid characters and the Windows set are both rejected, so a name
            // with ':' fails even where the file system allows it. Whitespace-only names, "." and
            // ".." fail too.
            return !string.IsNullOrWhiteSpace(fileName)
                && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && fileName.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) < 0
                && fileName != "." && fileName != "..";
        }
    }

    public static class VersionUtils
    {
        public static bool IsValid(string version)
        {
            // Version.TryParse needs two to four numeric parts: "1.2" and " 1.2.3 " pass, while
            // "1" and "1.x" fail.
            return !string.IsNullOrWhiteSpace(version) && Version.TryParse(version.Trim(), out _);
        }
    }
}
