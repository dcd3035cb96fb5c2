using System;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The running program's process and platform.</summary>
    public static class SystemManager
    {
        /// <summary>A computer the program is developed on: one where the environment variable RDM_DEVELOPMENT is set.</summary>
        public static bool IsDevelopmentComputer => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RDM_DEVELOPMENT"));

        /// <summary>The program's own process.</summary>
        public static Process Process => Process.GetCurrentProcess();

        /// <summary>"64-bit" or "32-bit": the width of the running process.</summary>
        public static string RunningArchitectureBit => Environment.Is64BitProcess ? "64-bit" : "32-bit";
    }
}
