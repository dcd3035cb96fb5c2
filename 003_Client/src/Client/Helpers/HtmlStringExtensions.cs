namespace Daldevel.Utils
{
    public static class HtmlStringExtensions
    {
        /// <summary>The text with the characters HTML gives a meaning to (&lt; &gt; &amp; quotes) written as entities.</summary>
        public static string HtmlEncode(this string text)
        {
            return System.Net.WebUtility.HtmlEncode(text ?? string.Empty);
        }
    }
}
