using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Dropbox access for the Dropbox data source. The application's Dropbox registration (app key and secret) is not
    /// part of the source: it is read from the environment (RDM_DROPBOX_APP_KEY, RDM_DROPBOX_APP_SECRET), empty when
    /// not set, in which case signing in to Dropbox fails.
    /// </summary>
    public static partial class DropBoxManager
    {
        public static string ApiKey => Environment.GetEnvironmentVariable("RDM_DROPBOX_APP_KEY") ?? string.Empty;

        public static string AppSecret => Environment.GetEnvironmentVariable("RDM_DROPBOX_APP_SECRET") ?? string.Empty;

        /// <summary>A path as the Dropbox API wants it: '/'-separated, starting with '/', no trailing '/'; "" is the root.</summary>
        public static string FixupPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            var fixedPath = path.Trim().Replace('\\', '/');
            while (fixedPath.Contains("//"))
            {
                fixedPath = fixedPath.Replace("//", "/");
            }

            fixedPath = fixedPath.TrimEnd('/');
            if (fixedPath.Length == 0)
            {
                return string.Empty;
            }

            return fixedPath.StartsWith("/", StringComparison.Ordinal) ? fixedPath : "/" + fixedPath;
        }
    }
}
