/*
 * Reports facts about the running program and its host: the assembly's company and version, the
 * runtime (Mono or .NET), whether the OS is Unix-like, and a readable OS name taken from
 * /etc/os-release when present. The process, the architecture and the development flag are passed
 * through from SystemManager.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The operating system, the runtime and the program's assembly.</summary>
    public class SystemService : ISystemService
    {
        private static readonly Assembly Assembly = typeof(SystemService).Assembly;

        public string ServiceName => nameof(SystemService);

        /// <summary>
        /// Empty string when the assembly carries no company attribute.
        /// </summary>
        public string AssemblyCompany =>
            ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly, typeof(AssemblyCompanyAttribute)))?.Company ?? string.Empty;

        /// <summary>
        /// An assembly name without a version reports 1.0.0.0.
        /// </summary>
        public string AssemblyVersion => (Assembly.GetName().Version ?? new Version(1, 0, 0, 0)).ToString();

        public string DotNetRunTime
        {
            get
            {
                // Mono.Runtime only resolves under Mono, where its non-public static
                // GetDisplayName gives the Mono version text; elsewhere the result is ".NET "
                // followed by Environment.Version.
                Type mono = Type.GetType("Mono.Runtime");
                MethodInfo displayName = mono?.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static);
                string runtime = displayName != null ? "Mono " + displayName.Invoke(null, null) : ".NET " + Environment.Version;
                return runtime;
            }
        }

        /// <summary>A computer the program is developed on: one where the environment variable RDM_DEVELOPMENT is set.</summary>
        public bool IsDevelopmentComputer => Managers.SystemManager.IsDevelopmentComputer;

        /// <summary>This edition runs on Linux (and other Unix systems with GTK 3).</summary>
        public bool IsSupportedOS => Environment.OSVersion.Platform == PlatformID.Unix;

        public string OSInfo
        {
            get
            {
                string pretty = ReadOsRelease("PRETTY_NAME");
                // A line PRETTY_NAME="Example Linux 1" gives "Example Linux 1 (" + OS version +
                // ")"; without it, the plain Environment.OSVersion text is used.
                return string.IsNullOrEmpty(pretty) ? Environment.OSVersion.ToString() : pretty + " (" + Environment.OSVersion.Version + ")";
            }
        }

        public Process Process => Managers.SystemManager.Process;

        public string RunningArchitectureBit => Managers.SystemManager.RunningArchitectureBit;

        /// <summary>
        /// Returns the value of the first line starting with key=, compared case-sensitively, with
        /// surrounding double quotes trimmed. A missing file, no match, or a read or permission
        /// error gives null.
        /// </summary>
        private static string ReadOsRelease(string key)
        {
            try
            {
                const string fileName = "/etc/os-release";
                if (!File.Exists(fileName))
                {
                    return null;
                }

                foreach (string line in File.ReadAllLines(fileName))
                {
                    if (line.StartsWith(key + "=", StringComparison.Ordinal))
                    {
                        return line.Substring(key.Length + 1).Trim('"');
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            return null;
        }
    }
}
