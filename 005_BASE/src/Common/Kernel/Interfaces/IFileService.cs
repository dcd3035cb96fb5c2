/*
 * Contract behind the FileService facade. It has read-only directory and file-name properties, a
 * sequence of recording directories, and two query methods. Every member only reads, so this
 * interface offers no way to change a path.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Managers;
    using System.Collections.Generic;
    using System.IO;

    public interface IFileService : IService
    {
        string ApplicationDirectory { get; }
        string ConnectionLogFileName { get; }
        string CurrentFavoriteFolderListFileName { get; }
        string CurrentMruFileName { get; }
        string LocalApplicationDirectory { get; }
        string LogDebugFileName { get; }
        string LogFileName { get; }
        string OfflineDataDirectory { get; }
        IEnumerable<string> RecordingDataDirectories { get; }
        string RepositoriesFileName { get; }
        string TempDirectory { get; }
        string GetDirectoryName(string path);
        string[] GetOfflineDataFileNames();
    }
}
