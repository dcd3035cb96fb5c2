/*
 * Exposes the program's well-known directories, file names and path helpers as an IFileService.
 * Almost every member reads or calls the static FileManager. The exceptions are ServiceName and
 * CreateFileSystemWatcher, which builds its watcher directly. Paths such as
 * CurrentDataSourceDirectory and the offline file names come from the manager, which can depend on
 * a given data source.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    #region

    using System.Collections.Generic;
    using System.IO;

    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Managers;

    #endregion

    public class FileService : IFileService
    {
        #region Properties

        /// <summary>
        /// ApplicationDataDirectory returns FileManager.ApplicationHomeDirectory, not a manager
        /// member named ApplicationDataDirectory.
        /// </summary>
        public string ApplicationDataDirectory => FileManager.ApplicationHomeDirectory;

        public string ApplicationDirectory => FileManager.ApplicationDirectory;

        public string ConnectionLogFileName => FileManager.ConnectionLogFileName;

        public string CurrentDataSourceDirectory => FileManager.CurrentDataSourceDirectory;
        
        public string CurrentFavoriteFolderListFileName => FileManager.CurrentFavoriteFolderListFileName;

        public string CurrentMruFileName => FileManager.CurrentMruFileName;

        public string CurrentOptionFileName => FileManager.CurrentOptionFileName;

        public string DbLogFileName => FileManager.DbLogFileName;

        public string DefaultConfigurationFileName => FileManager.DefaultConfigurationFileName;

        public string DataSourceDefaultDirectory => FileManager.DataSourceDefaultDirectory;

        public string ExecutablePath => FileManager.ExecutablePath;

        public string ForbiddenPasswordFileName => FileManager.ForbiddenPasswordFileName;

        public string LocalApplicationDirectory => FileManager.LocalApplicationDirectory;

        public string LogDebugFileName => FileManager.LogDebugFileName;

        public string LogFileName => FileManager.LogFileName;

        public string OfflineDataDirectory => FileManager.OfflineDataDirectory;

        /// <summary>
        /// The enumerable is returned as the manager provides it.
        /// </summary>
        public IEnumerable<string> RecordingDataDirectories => FileManager.RecordingDataDirectories;

        public string RepositoriesFileName => FileManager.RepositoriesFileName;

        public string ServiceName => "FileService";

        public string TempDirectory => FileManager.TempDirectory;

        #endregion

        #region Methods

        /// <summary>
        /// Each call returns a new, unconfigured FileSystemWatcher that does not come from the
        /// manager. The caller has to set its path and filters and dispose it.
        /// </summary>
        public FileSystemWatcher CreateFileSystemWatcher()
        {
            return new FileSystemWatcher();
        }
    
        public string GetDataSourceDirectory(BaseConnectionDataSource dataSource)
        {
            return FileManager.GetDataSourceDirectory(dataSource);
        }

        public string GetDirectoryName(string path)
        {
            return FileManager.GetDirectoryName(path);
        }

        public string GetFileMD5Hash(string filename)
        {
            return FileManager.GetFileMD5Hash(filename);
        }

        public string GetFileName(string path)
        {
            return FileManager.GetFileName(path);
        }

        public string GetFullPath(string fileName)
        {
            return FileManager.GetFullPath(fileName);
        }

        public string GetImageNameFromDefaultDirectory(string filename)
        {
            return FileManager.GetImageNameFromDefaultDirectory(filename);
        }

        /// <summary>
        /// The defaults, a null extension and isMeta false, are passed to the manager unchanged.
        /// </summary>
        public string GetOfflineFileName(BaseConnectionDataSource connectionDataSource, string extension = null, bool isMeta = false)
        {
            return FileManager.GetOfflineFileName(connectionDataSource, extension, isMeta);
        }

        public string[] GetOfflineDataFileNames()
        {
            return FileManager.GetOfflineDataFileNames();
        }

        public string GetOfflineUserInfoFileName(BaseConnectionDataSource connectionDataSource)
        {
            return FileManager.GetOfflineUserInfoFileName(connectionDataSource);
        }

        public string ReplaceInvalidChars(string fileName)
        {
            return FileManager.ReplaceInvalidChars(fileName);
        }

        /// <summary>
        /// The write is done by the manager, with the name and text passed unchanged.
        /// </summary>
        public void WriteAllText(string fileName, string text)
        {
            FileManager.WriteAllText(fileName, text);
        }

        public string GetMIMEType(string fileName)
        {
            return FileManager.GetMIMEType(fileName);
        }

        #endregion
    }
}
