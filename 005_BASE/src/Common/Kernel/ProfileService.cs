/*
 * Forwards profiling checks and debug logging to the registered IProfileService, and exposes that
 * service's IProfilingViewer.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Core;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IProfileService (see ServiceContainer).
    public static class ProfileService
    {
        public static IProfileService Instance => ServiceContainer.Resolve<IProfileService>();

        public static bool IsEnabled
        {
            get => Instance.IsEnabled;
        }

        public static IProfilingViewer Viewer
        {
            get => Instance.Viewer;
        }

        public static bool IsProfilerLevel(ProfilerLevel level) => Instance.IsProfilerLevel(level);

        /// <summary>
        /// level defaults to ProfilerLevel.Normal. The text argument is built before the call
        /// whatever the level, so costly text can be guarded with IsProfilerLevel first.
        /// </summary>
        public static void LogDebug(string text, ProfilerLevel level = ProfilerLevel.Normal) => Instance.LogDebug(text, level);
    }
}
