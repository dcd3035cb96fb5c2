/*
 * Reports facts about the running process, such as name, version, bitness, memory, uptime and
 * network state, mostly by reading ApplicationManager. It also drives start-up in two calls.
 * InitializePhaseOne must come first: it may end the program on a command-line switch, and
 * otherwise it loads the options that InitializePhaseTwo then reads and saves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The running application (see <see cref="ApplicationManager"/>) and the two phases of its start.</summary>
    public class ApplicationService : IApplicationService
    {
        /// <summary>
        /// Taken from the process once, when the service is created, and used as the base of
        /// RunningSinceText.
        /// </summary>
        private readonly DateTime startTime = Process.GetCurrentProcess().StartTime;

        public string ServiceName => nameof(ApplicationService);

        public string ApplicationName => ApplicationManager.ApplicationName;

        public IApplicationDescriptor Descriptor => ApplicationManager.Descriptor;

        public bool Is64Bit => Environment.Is64BitProcess;

        public bool IsDVLSConsole => false;

        public bool IsInternetConnected
        {
            get
            {
                try
                {
                    // True when any non-loopback interface is up; no outside host is contacted. A
                    // NetworkInformationException reads as offline.
                    return NetworkInterface.GetIsNetworkAvailable()
                           && NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                                                                                  && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                }
                catch (NetworkInformationException)
                {
                    return false;
                }
            }
        }

        public bool IsProfileEnabled => Kernel.ProfileService.IsEnabled;

        public bool IsRemoteDesktopManager => ApplicationManager.IsRemoteDesktopManager;

        public string MemoryUsageText
        {
            get
            {
                using (var process = Process.GetCurrentProcess())
                {
                    // Working set in mebibytes with one decimal: 157286400 bytes gives "150.0 MB",
                    // with the decimal separator following the current culture.
                    return string.Format("{0:N1} MB", process.WorkingSet64 / (1024.0 * 1024.0));
                }
            }
        }

        public string RunningSinceText
        {
            get
            {
                TimeSpan running = DateTime.Now - this.startTime;
                // After 1 day 2 h 3 min 4 s the text ends "(1d 02:03:04)". Whole days come from
                // TotalDays because Hours stops at 23.
                return string.Format("{0} ({1}d {2:00}:{3:00}:{4:00})", this.startTime.ToString("g"), (int)running.TotalDays, running.Hours, running.Minutes, running.Seconds);
            }
        }

        /// <summary>AppleScript exists on macOS only.</summary>
        public bool SupportAppleScript => false;

        public string Version => ApplicationManager.Version;

        public void DoEvents()
        {
            ApplicationManager.DoEvents();
        }

        /// <summary>
        /// First phase of the start, before any window: answers the informational command-line switches (the result
        /// is then the exit code and the program ends) and loads the options.
        /// </summary>
        public int? InitializePhaseOne(string[] args)
        {
            args = args ?? new string[0];
            // The version switch is checked before help, so both together print only the version.
            // Returning 0 means exit with that code, and null means carry on.
            if (args.Any(a => IsSwitch(a, "version")))
            {
                Console.WriteLine("{0} {1}", this.ApplicationName, this.Version);
                return 0;
            }

            if (args.Any(a => IsSwitch(a, "help") || a == "-h" || a == "/?"))
            {
                Console.WriteLine("{0} {1}", this.ApplicationName, this.Version);
                Console.WriteLine("  --version   print the version and exit");
                Console.WriteLine("  --help      print this help and exit");
                return 0;
            }

            // Options are loaded only when start-up goes on, so InitializePhaseTwo depends on this
            // call having returned null.
            Kernel.OptionService.LoadOptions();
            return null;
        }

        /// <summary>Second phase, once the options are loaded: removes the files queued for deletion and logs the start.</summary>
        public void InitializePhaseTwo(string[] args)
        {
            var pending = Kernel.OptionService.Options.DeleteOnStartUp;
            if (pending != null && pending.Count > 0)
            {
                // Iterates over a copy because deleted names are removed from the list inside the
                // loop.
                foreach (string fileName in pending.ToArray())
                {
                    try
                    {
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }

                        // A name is dropped once its file is gone, including when the file was
                        // already missing. A failed delete leaves the name queued for the next
                        // start.
                        pending.Remove(fileName);
                    }
                    catch (IOException ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }

                // Saved even when nothing could be removed, so the options keep only the names
                // still queued.
                Kernel.OptionService.SaveOptions();
            }

            LogManager.LogDebug(string.Format("{0} {1} started ({2}, {3})", this.ApplicationName, this.Version,
                Environment.OSVersion, this.Is64Bit ? "64-bit" : "32-bit"), DebugLevel.Info);
        }

        public bool IsProfileLevel(ProfilerLevel level)
        {
            return Kernel.ProfileService.IsProfilerLevel(level);
        }

        private static bool IsSwitch(string arg, string name)
        {
            string trimmed = (arg ?? string.Empty).TrimStart('-', '/');
            // Requires at least one leading - or /, then the rest must equal the name ignoring
            // case: "--version", "/Version" and "-version" match, but "version" does not.
            return trimmed.Length < (arg ?? string.Empty).Length && string.Equals(trimmed, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
