using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The program runs as a console (command line, no windows): started with --console, or without a display.</summary>
    public static class ConsoleManager
    {
        /// <summary>
        /// The first argument is the program path and is skipped. Leading '-' and '/' are ignored,
        /// so --console, -console and /console all match. On Unix other than macOS, having neither
        /// DISPLAY (X11) nor WAYLAND_DISPLAY set also means console mode.
        /// </summary>
        public static bool ConsoleMode { get; set; } =
            Environment.GetCommandLineArgs().Skip(1).Any(a => string.Equals(a.TrimStart('-', '/'), "console", StringComparison.OrdinalIgnoreCase))
            || (Environment.OSVersion.Platform == PlatformID.Unix && !RuntimeInformation.IsOSPlatform(OSPlatform.OSX) && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WAYLAND_DISPLAY")));
    }
}
