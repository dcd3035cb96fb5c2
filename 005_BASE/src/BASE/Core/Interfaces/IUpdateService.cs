using System;
using System.Threading.Tasks;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Checks the vendor's product information for a newer version of the application.</summary>
    public interface IUpdateService : IService
    {
        /// <summary>Raised (on the checking thread) when a newer version than the running one is published.</summary>
        event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;

        /// <summary>
        /// Checks in the background. <paramref name="silent"/>: tell the user nothing unless a new version exists;
        /// <paramref name="startup"/>: the check made at start-up (a version the user chose to skip is not offered).
        /// The task's result is the newer version, or null (none, or the server could not be reached).
        /// </summary>
        Task<Version> CheckForUpdateAsync(bool silent, bool startup);
    }

    public class UpdateAvailableEventArgs : EventArgs
    {
        public UpdateAvailableEventArgs(Version version, string versionHistoryUrl)
        {
            this.Version = version;
            this.VersionHistoryUrl = versionHistoryUrl;
        }

        public Version Version { get; }

        public string VersionHistoryUrl { get; }

        /// <summary>Set by a handler that showed the news to the user.</summary>
        public bool Handled { get; set; }
    }
}
