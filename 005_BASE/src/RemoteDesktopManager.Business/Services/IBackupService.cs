using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>
    /// The interface of the Backup service
    /// </summary>
    public interface IBackupService : IService
    {
        /// <summary>
        /// Gets a value indicating whether this instance is expired.
        /// </summary>
        bool IsExpired { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is supported.
        /// </summary>
        bool IsSupported { get; }

        /// <summary>
        /// Begins the batch.
        /// </summary>
        void BeginBatch();

        /// <summary>
        /// Ends the batch.
        /// </summary>
        void EndBatch();
    }
}
