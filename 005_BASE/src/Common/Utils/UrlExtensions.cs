namespace Daldevel.Utils
{
    public static class UrlExtensions
    {
        /// <summary>The web address with the port put after its host, unless it names one already (or the port is not set).</summary>
        public static string AddPortToURL(this string url, int port)
        {
            return url.AddPortToHost(port);
        }
    }
}
