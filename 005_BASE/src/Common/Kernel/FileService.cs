/*
 * Exposes the program's directory and file-name values, read from the registered IFileService on
 * every property get. Nothing is cached here, so each value reflects the implementation registered
 * at that moment. Every property and both methods resolve the service again, which takes
 * ServiceContainer's lock once per read.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Services;
    using System.Collections.Generic;
    using System.IO;

    // Static access to the registered IFileService (see ServiceContainer).
    public static class FileService
    {
        /// <summary>
        /// Throws InvalidOperationException when no IFileService is registered. A caller reading
        /// several paths can hold this value in a local and resolve only once.
        /// </summary>
        public static IFileService Instance => ServiceContainer.Resolve<IFileService>();

        public static string ApplicationDirectory
        {
            get => Instance.ApplicationDirectory;
        }

        public static string ConnectionLogFileName
        {
            get => Instance.ConnectionLogFileName;
        }

        public static string CurrentFavoriteFolderListFileName
        {
            get => Instance.CurrentFavoriteFolderListFileName;
        }

        public static string CurrentMruFileName
        {
            get => Instance.CurrentMruFileName;
        }

        public static string LocalApplicationDirectory
        {
            get => Instance.LocalApplicationDirectory;
        }

        public static string LogDebugFileName
        {
            get => Instance.LogDebugFileName;
        }

        public static string LogFileName
        {
            get => Instance.LogFileName;
        }

        public static string OfflineDataDirectory
        {
            get => Instance.OfflineDataDirectory;
        }

        /// <summary>
        /// The sequence is passed through as the implementation returns it. This facade neither
        /// copies nor materialises it.
        /// </summary>
        public static IEnumerable<string> RecordingDataDirectories
        {
            get => Instance.RecordingDataDirectories;
        }

        public static string RepositoriesFileName
        {
            get => Instance.RepositoriesFileName;
        }

        public static string TempDirectory
        {
            get => Instance.TempDirectory;
        }

        /// <summary>
        /// Null, empty or malformed paths get whatever handling the implementation gives them.
        /// </summary>
        public static string GetDirectoryName(string path) => Instance.GetDirectoryName(path);

        /// <summary>
        /// Returns the implementation's array directly.
        /// </summary>
        public static string[] GetOfflineDataFileNames() => Instance.GetOfflineDataFileNames();
    }
}
