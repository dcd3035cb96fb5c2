/*
 * Resolves the folder and file paths the application uses on Linux, creating folders as their
 * properties are read. Base folders come from XdgDirectory, which takes an absolute XDG variable
 * or else a folder under HOME. EnsureDirectory then creates the folder and hands the path back, so
 * most getters both compute and create. The options files always resolve to the configuration
 * folder because OptionSource is fixed, while logs, images, templates, offline caches and
 * per-data-source files sit in the data folder. The remaining helpers handle entry folder paths,
 * file names, hashes, MIME types and UTF-8 writes, and share no mutable state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The folders and files of the application on Linux. Settings live in the user's configuration folder
    /// ($XDG_CONFIG_HOME, by default ~/.config, then RemoteDesktopManager); data (local databases, logs, offline caches,
    /// recordings, templates) in the user's data folder ($XDG_DATA_HOME, by default ~/.local/share, then
    /// RemoteDesktopManager).
    /// </summary>
    public static class FileManager
    {
        /// <summary>
        /// The data folder, the configuration folder, the temp folder name and
        /// LocalApplicationSubDirectory all use this name, so changing it moves all of them at
        /// once.
        /// </summary>
        public const string ApplicationFolderName = "RemoteDesktopManager";

        private const string OptionFileName = "RemoteDesktopManager.cfg";
        private const string OptionExtensionFileName = "RemoteDesktopManager.Extension.cfg";

        /// <summary>
        /// Keys ignore case, so ".PDF" and ".pdf" find the same type.
        /// </summary>
        private static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".bmp", "image/bmp" }, { ".css", "text/css" }, { ".csv", "text/csv" }, { ".doc", "application/msword" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" }, { ".gif", "image/gif" },
            { ".gz", "application/gzip" }, { ".htm", "text/html" }, { ".html", "text/html" }, { ".ico", "image/x-icon" },
            { ".jpeg", "image/jpeg" }, { ".jpg", "image/jpeg" }, { ".js", "application/javascript" }, { ".json", "application/json" },
            { ".md", "text/markdown" }, { ".mp3", "audio/mpeg" }, { ".mp4", "video/mp4" }, { ".pdf", "application/pdf" },
            { ".png", "image/png" }, { ".ppt", "application/vnd.ms-powerpoint" },
            { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" }, { ".rdm", "application/xml" },
            { ".rtf", "application/rtf" }, { ".svg", "image/svg+xml" }, { ".tar", "application/x-tar" }, { ".txt", "text/plain" },
            { ".wav", "audio/wav" }, { ".xls", "application/vnd.ms-excel" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" }, { ".xml", "application/xml" },
            { ".zip", "application/zip" }
        };

        /// <summary>Where the current options come from.</summary>
        public enum OptionSourceEnum
        {
            /// <summary>
            /// Selects the options file in the data folder.
            /// </summary>
            LocalApplicationSettings,
            /// <summary>
            /// Selects the options file in the configuration folder.
            /// </summary>
            RoamingApplicationSettings
        }

        /// <summary>The folder of the program's files.</summary>
        public static string ApplicationDirectory => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The user's data folder of the application.</summary>
        public static string ApplicationHomeDirectory => EnsureDirectory(Path.Combine(XdgDirectory("XDG_DATA_HOME", ".local/share"), ApplicationFolderName));

        /// <summary>The user's configuration folder of the application.</summary>
        public static string ConfigurationDirectory => EnsureDirectory(Path.Combine(XdgDirectory("XDG_CONFIG_HOME", ".config"), ApplicationFolderName));

        /// <summary>
        /// The backup sits next to the current options file, e.g.
        /// ~/.config/RemoteDesktopManager/RemoteDesktopManager.Extension.cfg.backup.
        /// </summary>
        public static string BackupOptionExtensionFileName => CurrentOptionExtensionFileName + ".backup";

        public static string BackupOptionFileName => CurrentOptionFileName + ".backup";

        public static string ConnectionLogFileName => Path.Combine(ApplicationHomeDirectory, "ConnectionLog.log");

        /// <summary>The folder of the files kept for the current data source.</summary>
        public static string CurrentDataSourceDirectory => GetDataSourceDirectory(ServiceContainer.TryResolve<IDataSourceService>()?.DataSource);

        /// <summary>
        /// When no data source service is registered, or no data source is open, this resolves to
        /// the "Default" data source folder.
        /// </summary>
        public static string CurrentFavoriteFolderListFileName => Path.Combine(CurrentDataSourceDirectory, "FavoriteFolders.xml");

        public static string CurrentMruFileName => Path.Combine(CurrentDataSourceDirectory, "MRU.xml");

        /// <summary>
        /// OptionSource is always roaming, so this is the configuration folder, and the extension
        /// and backup files land there too.
        /// </summary>
        public static string CurrentOptionDirectory => Path.GetDirectoryName(CurrentOptionFileName);

        public static string CurrentOptionExtensionFileName => Path.Combine(CurrentOptionDirectory, OptionExtensionFileName);

        public static string CurrentOptionFileName => OptionSource == OptionSourceEnum.RoamingApplicationSettings ? LocalRoamingOptionFileNameRaw : LocalOptionFileNameRaw;

        public static string CustomImagePath => EnsureDirectory(Path.Combine(ApplicationHomeDirectory, "CustomImages"));

        public static string CustomSvgImagePath => EnsureDirectory(Path.Combine(CustomImagePath, "Svg"));

        public static string DataSourceDefaultDirectory => LocalApplicationDirectory;

        public static string DbLogFileName => Path.Combine(ApplicationHomeDirectory, "Log.db");

        /// <summary>Options given with the program, used when the user has none yet.</summary>
        public static string DefaultConfigurationFileName => Path.Combine(ApplicationDirectory, "Default.cfg");

        public static string DefaultTypeTemplateDirectory => EnsureDirectory(Path.Combine(ApplicationHomeDirectory, "Templates"));

        /// <summary>
        /// GetEntryAssembly can be null when no managed entry point started the process, so this
        /// assembly's location is used instead. RestartApplication starts this path again.
        /// </summary>
        public static string ExecutablePath => (Assembly.GetEntryAssembly() ?? typeof(FileManager).Assembly).Location;

        public static string ForbiddenPasswordFileName => Path.Combine(ApplicationHomeDirectory, "ForbiddenPasswords.txt");

        public static string LocalApplicationDirectory => ApplicationHomeDirectory;

        /// <summary>The application's folder name under the local application data folder.</summary>
        public static string LocalApplicationSubDirectory => ApplicationFolderName;

        /// <summary>
        /// This file is under the data folder, whereas the roaming file that CurrentOptionFileName
        /// picks is under the configuration folder.
        /// </summary>
        public static string LocalOptionFileNameRaw => Path.Combine(LocalApplicationDirectory, OptionFileName);

        public static string LocalRoamingOptionFileNameRaw => Path.Combine(ConfigurationDirectory, OptionFileName);

        public static string LogDebugFileName => Path.Combine(ApplicationHomeDirectory, "RemoteDesktopManager.debug.log");

        public static string LogFileName => Path.Combine(ApplicationHomeDirectory, "RemoteDesktopManager.log");

        public static string OfflineDataDirectory => EnsureDirectory(Path.Combine(ApplicationHomeDirectory, "Offline"));

        /// <summary>On Linux the options are per user, in the configuration folder.</summary>
        public static OptionSourceEnum OptionSource => OptionSourceEnum.RoamingApplicationSettings;

        public static IEnumerable<string> RecordingDataDirectories
        {
            get
            {
                // This is an iterator, so the Recordings folder is created only when the sequence
                // is enumerated, not when the property is read.
                yield return EnsureDirectory(Path.Combine(ApplicationHomeDirectory, "Recordings"));
            }
        }

        public static string RepositoriesFileName => Path.Combine(OfflineDataDirectory, "Repositories.dat");

        /// <summary>Options next to the program (a portable installation).</summary>
        public static string RootOptionFileName => Path.Combine(ApplicationDirectory, OptionFileName);

        /// <summary>The temporary folder of the application, ending with a separator.</summary>
        public static string TempDirectory => EnsureDirectory(Path.Combine(Path.GetTempPath(), ApplicationFolderName + "-" + Environment.UserName)) + Path.DirectorySeparatorChar;

        public static string GetDataSourceDirectory(BaseConnectionDataSource dataSource)
        {
            // With no data source the files go to DataSources/Default under the data folder.
            string name = dataSource == null ? "Default" : dataSource.ID.ToString();
            return EnsureDirectory(Path.Combine(ApplicationHomeDirectory, "DataSources", name));
        }

        /// <summary>The parent of a folder path of entries ("A\B\C" gives "A\B").</summary>
        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            // Trailing separators are dropped first, so "A\B\" gives "A". Both '\' and '/' count,
            // and "C" alone gives an empty parent.
            string trimmed = path.TrimEnd('\\', '/');
            int index = trimmed.LastIndexOfAny(new[] { '\\', '/' });
            return index < 0 ? string.Empty : trimmed.Substring(0, index);
        }

        /// <summary>The last part of a folder path of entries ("A\B\C" gives "C").</summary>
        public static string GetFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            string trimmed = path.TrimEnd('\\', '/');
            int index = trimmed.LastIndexOfAny(new[] { '\\', '/' });
            // "A/B/" gives "B"; with no separator the whole trimmed path is the name.
            return index < 0 ? trimmed : trimmed.Substring(index + 1);
        }

        public static string GetFileMD5Hash(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return string.Empty;
            }

            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(fileName))
            {
                // The result is 32 lowercase hex characters of the file's content, read as a
                // stream so a large file is not loaded whole.
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>The full path, with environment variables expanded and "~" standing for the home folder.</summary>
        public static string GetFullPath(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            // Only the %NAME% form is expanded, not $NAME.
            string path = Environment.ExpandEnvironmentVariables(fileName);
            // Only "~" and "~/..." are handled; "~bob/x" stays a relative path. "~/rdm/a.cfg"
            // becomes the home folder plus /rdm/a.cfg.
            if (path == "~" || path.StartsWith("~/", StringComparison.Ordinal))
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + path.Substring(1);
            }

            // Relative paths resolve against the program folder, not the current directory:
            // "data/a.cfg" becomes ApplicationDirectory plus data/a.cfg.
            return Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(ApplicationDirectory, path));
        }

        public static string GetImageNameFromDefaultDirectory(string fileName)
        {
            // Creates the Images folder; a null name returns that folder's own path.
            return Path.Combine(EnsureDirectory(Path.Combine(ApplicationHomeDirectory, "Images")), fileName ?? string.Empty);
        }

        public static string GetMIMEType(string fileName)
        {
            // Only the last extension counts, so "a.tar.gz" gives application/gzip. A name with no
            // extension gives the empty key and so octet-stream.
            string extension = Path.GetExtension(fileName ?? string.Empty);
            return mimeTypes.TryGetValue(extension, out string type) ? type : "application/octet-stream";
        }

        public static string[] GetOfflineDataFileNames()
        {
            // The pattern also matches "<ID>.meta.dat" files and Repositories.dat, which share
            // this folder.
            return Directory.GetFiles(OfflineDataDirectory, "*.dat");
        }

        public static string GetOfflineFileName(BaseConnectionDataSource connectionDataSource, string extension = null, bool isMeta = false)
        {
            // The data source must not be null. With isMeta and no extension the name is
            // "<ID>.meta.dat"; an extension, given with its dot, replaces ".dat".
            string name = connectionDataSource.ID.ToString() + (isMeta ? ".meta" : string.Empty);
            return Path.Combine(OfflineDataDirectory, name + (string.IsNullOrEmpty(extension) ? ".dat" : extension));
        }

        public static string GetOfflineUserInfoFileName(BaseConnectionDataSource connectionDataSource)
        {
            return Path.Combine(OfflineDataDirectory, connectionDataSource.ID + ".user");
        }

        /// <summary>The name with the characters that file systems refuse (also on Windows shares) replaced by '_'.</summary>
        public static string ReplaceInvalidChars(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            // Adds the characters Windows refuses to the platform's own list, which on Linux holds
            // only '\0' and '/'. Each refused or control character becomes one '_', so "a:b/c"
            // gives "a_b_c" with the same length.
            var invalid = new HashSet<char>(Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*"));
            var result = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                result.Append(invalid.Contains(c) || char.IsControl(c) ? '_' : c);
            }

            return result.ToString();
        }

        public static void WriteAllText(string fileName, string text)
        {
            // Here a relative name resolves against the current directory, unlike GetFullPath,
            // which uses the program folder.
            string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Writes UTF-8 without a byte order mark; a null text writes an empty file, and an
            // existing file is overwritten.
            File.WriteAllText(fileName, text ?? string.Empty, new UTF8Encoding(false));
        }

        /// <summary>
        /// Returning the path lets getters create and return in one expression; the Exists check
        /// only skips a needless create.
        /// </summary>
        private static string EnsureDirectory(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        private static string XdgDirectory(string variable, string defaultUnderHome)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            // A relative value is ignored, as if the variable were unset.
            if (!string.IsNullOrEmpty(value) && Path.IsPathRooted(value))
            {
                return value;
            }

            // An unset or empty HOME falls back to the runtime's user profile folder. With
            // XDG_CONFIG_HOME unset and HOME=/home/u, ConfigurationDirectory is
            // /home/u/.config/RemoteDesktopManager.
            string home = Environment.GetEnvironmentVariable("HOME");
            if (string.IsNullOrEmpty(home))
            {
                home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }

            return Path.Combine(home, defaultUnderHome);
        }
    }
}
