namespace Daldevel.Utils
{
    public static partial class ExtensionUtils
    {
        /// <summary>
        /// A multi-line value as stored in XML (line breaks escaped as character references, or Windows/old Mac line
        /// ends) with plain "\n" line breaks, for a text box; null gives an empty string.
        /// </summary>
        public static string ReplaceXmlLine(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // The CR+LF pairs must be replaced before the single CR and LF. Otherwise
            // "a&#xD;&#xA;b" would give "a\n\nb" instead of "a\nb".
            return value
                .Replace("&#xD;&#xA;", "\n").Replace("&#13;&#10;", "\n")
                .Replace("&#xA;", "\n").Replace("&#10;", "\n")
                .Replace("&#xD;", "\n").Replace("&#13;", "\n")
                .Replace("\r\n", "\n").Replace('\r', '\n');
        }
    }
}
