/*
 * Holds a process-wide flag for running inside PowerShell and an OpenCmdLet method that always
 * throws PlatformNotSupportedException.
 */
using System;
using System.Security.Cryptography;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PowerShellManager
    {
        private const string ModuleName = "ModuleName";


        /// <summary>
        /// Registry path template under the 32-bit registry view; {0} takes a snap-in name.
        /// </summary>
        private const string RemoteDesktopManagerSnapInPath =
            @"SOFTWARE\Wow6432Node\Microsoft\PowerShell\1\PowerShellSnapIns\{0}";

        /// <summary>
        /// Flag that tell if we run RDM in PowerShell
        /// </summary>
        public static bool IsPowerShell { get; set; }


        public static void OpenCmdLet()
        {
            throw new PlatformNotSupportedException();
        }
    }
}
