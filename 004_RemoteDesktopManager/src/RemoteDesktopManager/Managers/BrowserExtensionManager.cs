/*
 * Detects whether the browser extensions for Chrome, Opera, Firefox and Safari are installed, and
 * which versions, by checking fixed profile or extension folders under the user's Library. The
 * latest published versions come from a product-info page that is downloaded once and cached as
 * lines of "Name.Key=value". Each *PluginState method compares the installed version with the
 * published one to report NotInstalled, UpdateAvailable or Installed. Version strings from folder
 * names, manifests and the product page all go through GetVersion. File and network failures are
 * logged and treated as "not found" rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class BrowserExtensionManager
    {

        #region Constants    
        public const string CHROME_EXTENSION_NAME = "WebLoginChrome";
        public const string FIREFOX_EXTENSION_NAME = "WebLoginFirefox";
        public const string OPERA_EXTENSION_NAME = "WebLoginOpera";
        public const string SAFARI_EXTENSION_NAME = "WebLoginSafari";

        /// <summary>
        /// Used as the name of the extension's folder under the Chrome extensions path.
        /// </summary>
        private const string CHROME_EXTENSION_ID = "neimonjjffhehnojilepgfejkneaidmo";
        private const string CHROME_HELP = "https://help.vendor.example/weblogin_installationchrome.htm";

        private const string DEFAULT_CHROME_EXTENSION_PATH = "~/Library/Application Support/Google/Chrome/Default/Extensions";
        private const string DEFAULT_FIREFOX_EXTENSION_PATH = "~/Library/Application Support/Firefox/Profiles";
        private const string DEFAULT_OPERA_EXTENSION_PATH = "~/Library/Application Support/com.operasoftware.Opera/Extensions";
        private const string DEFAULT_SAFARI_EXTENSION_PATH = "~/Library/Safari/Extensions";

        private const string EXTERNAL_ADDON_MENU = "https://vendor.example/Home/BrowserExtensions";

        private const string FIREFOX_EXTENSION_ID = "DWLFirefox@daldevel.net";
        private const string FIREFOX_HELP = "https://help.vendor.example/weblogin_installationfirefox.htm";

        private const string OPERA_EXTENSION_ID = "pbgddncilcopdjinhhijbopkihcnhmed";
        private const string OPERA_HELP = "https://help.vendor.example/weblogin_installationopera.htm";

        /// <summary>
        /// Combined with the ".safariextz" suffix to form the expected file name.
        /// </summary>
        private const string SAFARI_EXTENSION_ID = "Daldevel Web Login";  

        #endregion


        #region Properties

        public static string BrowserExtensionWebMenu
        {
            get { return EXTERNAL_ADDON_MENU; }
        }

        public static string ChromeExtensionFullPath
        {
            get { return FileUtils.Combine(DEFAULT_CHROME_EXTENSION_PATH, CHROME_EXTENSION_ID); }
        }

        public static string ChromeExtensionName
        {
            get { return CHROME_EXTENSION_NAME; }
        }

        public static string ChromeHelpUrl
        {
            get { return CHROME_HELP; }
        }

        /// <summary>
        /// Lazily filled by ExternalAddOnLines; once a non-null array is stored, it is reused
        /// without fetching again.
        /// </summary>
        private static string[] externalAddOnInfos ;

        public static string[] ExternalAddOnLines
        {
            get
            {
                if (externalAddOnInfos == null)
                {
                    externalAddOnInfos = GetExternalAddOnLines();
                }
                return externalAddOnInfos;
            }
        }

        public static string FirefoxExtensionDefaultPath
        {
            get { return DEFAULT_FIREFOX_EXTENSION_PATH; }
        }

        public static string FirefoxExtensionName
        {
            get { return FIREFOX_EXTENSION_NAME; }
        }

        public static string FirefoxHelpUrl
        {
            get { return FIREFOX_HELP; }
        }

        public static string OperaExtensionFullPath
        {
            get { return FileUtils.Combine(DEFAULT_OPERA_EXTENSION_PATH, OPERA_EXTENSION_ID); }
        }

        public static string OperaExtensionName
        {
            get { return OPERA_EXTENSION_NAME; }
        }

        public static string OperaHelpUrl
        {
            get { return OPERA_HELP; }
        }

        public static string SafariExtensionFullPath
        {
            get { return FileUtils.Combine(DEFAULT_SAFARI_EXTENSION_PATH, SAFARI_EXTENSION_ID + ".safariextz"); }
        }

        public static string SafariExtensionName
        {
            get { return SAFARI_EXTENSION_NAME; }
        }



        #endregion

        #region Methods

        /// <summary>
        /// NotInstalled when the folder or a parsable version is missing. Installed when no
        /// published version is known or the installed one is not older. UpdateAvailable only when
        /// the installed version is lower.
        /// </summary>
        public static ExtensionStatus ChromePluginState()
        {
            if (!IsChromeExtensionInstalled())
                return ExtensionStatus.NotInstalled;

            var currentVersion = GetChromeExtensionVersionInstalled();

            if (currentVersion == null)
                return ExtensionStatus.NotInstalled;

            var lastVersion = GetLastExtensionVersion(CHROME_EXTENSION_NAME);

            if (lastVersion == null)
                return ExtensionStatus.Installed;

            if (currentVersion < lastVersion)
                return ExtensionStatus.UpdateAvailable;

            return ExtensionStatus.Installed;
        }

        /// <summary>
        /// Searches each profile folder ending in ".default" for the extension package under
        /// "extensions" and returns the first one found, or null.
        /// </summary>
        public static string FirefoxExtensionFullPath()
        {
            var firefoxPath = FirefoxExtensionDefaultPath;

            try
            {
                if (!Directory.Exists(firefoxPath))
                    return null;

                foreach (var directory in Directory.EnumerateDirectories(firefoxPath, "*.default"))
                {
                    var filePath = FileUtils.Combine(directory, "extensions");
                    filePath = FileUtils.Combine(filePath, "DWLFirefox@daldevel.net.xpi");

                    if (File.Exists(filePath))
                    {
                        return filePath;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }

        public static ExtensionStatus FirefoxPluginState()
        {
            var currentVersion = GetFirefoxExtensionVersionInstalled();

            if (currentVersion == null)
                return ExtensionStatus.NotInstalled;

            var lastVersion = GetLastExtensionVersion(FIREFOX_EXTENSION_NAME);

            if (lastVersion == null)
                return ExtensionStatus.Installed;

            if (currentVersion < lastVersion)
                return ExtensionStatus.UpdateAvailable;

            return ExtensionStatus.Installed;
        }

        /// <summary>
        /// Returns the version parsed from the name of the first subfolder enumerated in the
        /// extension folder, which holds one folder per installed version.
        /// </summary>
        public static Version GetChromeExtensionVersionInstalled()
        {
            var chromePath = ChromeExtensionFullPath;

            try
            {
                if (!IsChromeExtensionInstalled())
                    return null;

                foreach (var directory in Directory.EnumerateDirectories(chromePath))
                {
                    return GetVersion(Path.GetFileName(directory));
                }

                return null;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }

        /// <summary>
        /// Finds a line by case-insensitive prefix. For example, name "WebLoginChrome" gives the
        /// key "WEBLOGINCHROME.URL=", and the text after its 19 characters is returned; an empty
        /// string is returned when nothing matches.
        /// </summary>
        public static string GetExternalAddOnUrl(string name)
        {
            if (ArrayUtils.IsNullOrEmpty(ExternalAddOnLines))
                return string.Empty;

            string key = $"{name}.Url=".ToUpper();
            foreach (var value in ExternalAddOnLines)
            {
                if (value.ToUpper().StartsWith(key))
                    return value.Substring(key.Length);
            }

            return string.Empty;
        }

        public static Version GetFirefoxExtensionVersionInstalled()
        {
            try
            {
                var xpiPath = FirefoxExtensionFullPath();

                if (string.IsNullOrEmpty(xpiPath))
                    return null;

                // Reads manifest.json from inside the package, which is a zip archive, and parses
                // its "version" field; a missing field throws and ends in the catch, which returns
                // null.
                string jsonString = ZipHelper.GetFileInZipFile(xpiPath, "manifest.json");

                if (string.IsNullOrEmpty(jsonString))
                    return null;
                
                var dynObj = JObject.Parse(jsonString);
                return GetVersion(dynObj["version"].ToString());
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }

        /// <summary>
        /// Same case-insensitive prefix lookup as GetExternalAddOnUrl but with the key
        /// "&lt;NAME&gt;.VERSION="; null when there are no lines, no match or an unparsable
        /// version.
        /// </summary>
        public static Version GetLastExtensionVersion(string name)
        {
            if (ArrayUtils.IsNullOrEmpty(ExternalAddOnLines))
                return null;

            string key = $"{name}.Version=".ToUpper();
            foreach (var value in ExternalAddOnLines)
            {
                if (value.ToUpper().StartsWith(key))
                    return GetVersion(value.Substring(key.Length));
            }

            return null;
        }

        public static Version GetOperaExtensionVersionInstalled()
        {
            var operaPath = OperaExtensionFullPath;

            try
            {
                if (!IsOperaExtensionInstalled())
                    return null;

                foreach (var directory in Directory.EnumerateDirectories(operaPath))
                {
                    return GetVersion(Path.GetFileName(directory));
                }

                return null;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return null;
            }
        }

        public static bool IsChromeExtensionInstalled()
        {
            try
            {
                if (Directory.Exists(ChromeExtensionFullPath))
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return false;
            }
        }

        public static bool IsOperaExtensionInstalled()
        {
            try
            {
                if (Directory.Exists(OperaExtensionFullPath))
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return false;
            }
        }

        public static bool IsSafariExtensionIntalled()
        {
            try
            {
                if (Directory.Exists(SafariExtensionFullPath))
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return false;
            }
        }

        /// <summary>
        /// Chrome, Opera and Firefox are supported; Safari and every other browser return false.
        /// </summary>
        public static bool IsSupported(WebBrowserApplication webBrowserApplication)
        {
            switch (webBrowserApplication)
            {     
                case WebBrowserApplication.Chrome:
                case WebBrowserApplication.Opera:
                case WebBrowserApplication.Firefox:
                    return true;
                default:
                    return false;
            }
        }

        public static ExtensionStatus OperaPluginState()
        {
            var currentVersion = GetOperaExtensionVersionInstalled();

            if (currentVersion == null)
                return ExtensionStatus.NotInstalled;

            var lastVersion = GetLastExtensionVersion(OPERA_EXTENSION_NAME);

            if (lastVersion == null)
                return ExtensionStatus.Installed;

            if (currentVersion < lastVersion)
                return ExtensionStatus.UpdateAvailable;

            return ExtensionStatus.Installed;
        }



        /// <summary>
        /// Downloads the product-info page; both CRLF and '|' act as line separators. Empty content
        /// or any exception yields ArrayUtils.Empty, and the exception is logged silently.
        /// </summary>
        private static string[] GetExternalAddOnLines()
        {
            try
            {
                var content = StreamUtils.ReadFileContentFromWeb("https://vendor.example/productInfo.htm");

                if (string.IsNullOrEmpty(content))
                    return ArrayUtils.Empty;

                var values = content.Replace("\r\n", "|").Split('|');

                if (ArrayUtils.IsNullOrEmpty(values))
                    return ArrayUtils.Empty;

                return values;
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);
                return ArrayUtils.Empty;
            }
        }

        private static Version GetVersion(string version)
        {
            try
            {
                if (string.IsNullOrEmpty(version))
                    return null;

                if (version.Contains("_"))
                {
                    version = version.Remove(version.IndexOf("_", StringComparison.Ordinal)).Trim();
                }

                if (version.Length == 5)
                {
                    version += ".0";
                }

                return new Version(version);
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);
                LogManager.LogSilentError("getVersion with version =\"" + version + "\"", true);
                return null;
            }
        }
        #endregion
    }
}
