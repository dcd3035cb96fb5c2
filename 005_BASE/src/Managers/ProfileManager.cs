using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The profiler as the business classes reach it (the registered profile service, when there is one).</summary>
    public static class ProfileManager
    {
        /// <summary>Whether the server data sources are asked for their own profiler lines.</summary>
        public static bool IsRemoteEnabled => ServiceContainer.TryResolve<IProfileService>()?.IsRemoteEnabled ?? false;

        public static void LogDebug(string text, ProfilerLevel level = ProfilerLevel.Normal)
        {
            ServiceContainer.TryResolve<IProfileService>()?.LogDebug(text, level);
        }
    }
}
