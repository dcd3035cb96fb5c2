/*
 * Reads resources embedded in the loaded assemblies by their full manifest names, and either
 * copies them to disk or returns their text. GetManifestResource searches every non-dynamic
 * assembly in the app domain and returns the first match, and GetText decodes that stream.
 * DeployManifestFile looks only in the executing and entry assemblies. PrepareCssText wraps CSS
 * text, such as the export styles named here, in a style element for HTML pages.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ManifestManager
    {
        /// <summary>
        /// Addoninfo50 is link to Daldevel.RemoteDesktopManager.Services assembly
        /// </summary>
        public const string AddOnInfo50 = @"Daldevel.RemoteDesktopManager.Services.Resources.Addoninfo50.xml";
        /// <summary>
        /// Resource names are the default namespace followed by the folder path and the file name,
        /// all separated by dots.
        /// </summary>
        public const string DiffPlexHtml = @"Daldevel.RemoteDesktopManager.Resources.Html.DiffPlex.htm";
        public const string ExportHtmlStyle = @"Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
        public const string ExportHtmlStyleBlack = @"Daldevel.RemoteDesktopManager.Resources.CSS.black.ExportHtmlStyleBlack.css";
        public const string ExportHtmlStyleDark = @"Daldevel.RemoteDesktopManager.Resources.CSS.dark.ExportHtmlStyleDark.css";
        public const string HelpPasswordPattern = @"Daldevel.RemoteDesktopManager.Resources.Html.HelpPasswordPattern.htm";
        public const string JSEncryption = @"Daldevel.RemoteDesktopManager.Resources.Javascript.jsencryption.js";
        public const string MyDataSourceInformationHtmlStyle = @"Daldevel.RemoteDesktopManager.Resources.CSS.MyDataSourceInformationHtmlStyle.css";

        /// <summary>
        /// Copy manifest (<paramref name="manifestName"/> from RDM) to file (<paramref name="fileName"/>)
        /// </summary>
        /// <param name="fileName">Destination full file name (ex: c:\\file.txt)</param>
        /// <param name="manifestName">A valid manifest</param>
        public static void DeployManifestFile(string fileName, string manifestName)
        {
            // Tries this assembly first, then the entry assembly; when neither has the resource,
            // an error naming the destination file is shown and no file is created.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(manifestName);
            if (stream == null)
            {
                stream = Assembly.GetEntryAssembly().GetManifestResourceStream(manifestName);
            }

            if (stream == null)
            {
                UIService.ShowErrorMessage(String.Format(MsgResources.UnableToFindTheEmbeddedX, fileName), false);
                return;
            }
            // File.Create overwrites any existing file at fileName.
            using (FileStream fs = File.Create(fileName))
            {
                stream.Copy(fs);
            }
        }

        public static Stream GetManifestResource(string manifestName)
        {
            if (String.IsNullOrEmpty(manifestName))
                return null;

            Stream stream = null;

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Dynamic assemblies are skipped because GetManifestResourceStream does not
                // support them.
                if (assembly.IsDynamic)
                    continue;

                // Assemblies are checked in the order GetAssemblies returns them, so if two
                // assemblies embed the same name, the earlier one wins.
                stream = assembly.GetManifestResourceStream(manifestName);
                if (stream != null)
                    break;
            }

            return stream;
        }
        public static string GetText(string manifestName)
        {
            return GetText(manifestName, null);
        }
        public static string GetText(string manifestName, Encoding encoding)
        {
            Stream stream = GetManifestResource(manifestName);

            if (stream == null)
                return null;

            string text;
            if (encoding == null)
            {
                // With no encoding given, a byte order mark selects the encoding, and UTF-8 is
                // used otherwise; disposing the reader also closes the resource stream.
                using (StreamReader reader = new StreamReader(stream, true))
                    text = reader.ReadToEnd();
            }
            else
            {
                using (StreamReader reader = new StreamReader(stream, encoding))
                {
                    text = reader.ReadToEnd();
                }
            }
            return text;
        }

        public static string PrepareCssText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // Text that already holds the style tag is returned as is; other text such as "body{}"
            // is placed between a style start tag and an end tag, each on its own line.
            if (text.Contains("<style type=\"text/css\""))
                return text;

            return "<style type=\"text/css\" >\r\n" + text + "\r\n</style>";
        }






    }
}
