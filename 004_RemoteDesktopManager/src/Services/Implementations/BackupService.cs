/*
 * Exposes backup state and batching by forwarding every member to the static BackupManager.
 * BeginBatch and EndBatch are separate calls, so callers pair them themselves.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The backup of the data source (see <see cref="BackupManager"/>).</summary>
    public class BackupService : IBackupService
    {
        public string ServiceName => nameof(BackupService);

        public bool IsExpired => BackupManager.IsExpired;

        public bool IsSupported => BackupManager.IsSupported;

        public void BeginBatch()
        {
            BackupManager.BeginBatch();
        }

        public void EndBatch()
        {
            BackupManager.EndBatch();
        }
    }
}
