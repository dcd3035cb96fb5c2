using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using System;

    /// <summary>
    /// The interface of the application service.
    /// </summary>
    public interface IApplicationService : IService
    {
        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        string ApplicationName { get; }

        /// <summary>
        /// Gets the descriptor.
        /// </summary>
        IApplicationDescriptor Descriptor { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is64 bit.
        /// </summary>
        bool Is64Bit { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is internet connected.
        /// </summary>
        bool IsInternetConnected { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is profile enabled.
        /// </summary>
        bool IsProfileEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is remote desktop manager.
        /// </summary>
        bool IsRemoteDesktopManager { get; }

        /// <summary>
        /// Gets the memory usage text.
        /// </summary>
        string MemoryUsageText { get; }

        /// <summary>
        /// Gets the running since text.
        /// </summary>
        string RunningSinceText { get; }

        /// <summary>
        /// Gets a value indicating whether [support apple script].
        /// </summary>
        bool SupportAppleScript { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is the DVLS console.
        /// </summary>
        bool IsDVLSConsole { get; } 

        #region Methods

        /// <summary>
        /// Do the events.
        /// </summary>
        void DoEvents();

        /// <summary>
        /// Initializes the phase one.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>Null or exit code</returns>
        int? InitializePhaseOne(string[] args);

        /// <summary>
        /// Initializes the phase two.
        /// </summary>
        /// <param name="args">The arguments.</param>
        void InitializePhaseTwo(string[] args);

        /// <summary>
        /// Determines whether [is profile level] [the specified level].
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>True if [is profile level] [the specified level], else false.</returns>
        bool IsProfileLevel(ProfilerLevel level);

        #endregion
    }
}
