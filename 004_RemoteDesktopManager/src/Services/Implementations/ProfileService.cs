/*
 * Records timings for the debug log in two forms. Named stopwatches are started and stopped as a
 * pair; per-name line totals add up elapsed time and calls over many start/stop pairs. One lock
 * guards both maps, and report text is built under it but written after it is released. Whether
 * anything is written is decided at each call from the current options' debug level, through
 * IsProfilerLevel. ShowViewer opens the debug log file with xdg-open.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Core;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The profiler: named timings and per-line totals written to the debug log (and to the profiling viewer when one
    /// is shown). Which categories are recorded follows the debug level of the options.
    /// </summary>
    public class ProfileService : IProfileService
    {
        /// <summary>
        /// Running one-shot timings by name; StopProfile removes the entry, so a name can be timed
        /// again once it has stopped.
        /// </summary>
        private readonly Dictionary<string, Stopwatch> profiles = new Dictionary<string, Stopwatch>();
        /// <summary>
        /// Accumulated timings by name; entries are never removed, so totals keep growing for the
        /// life of the service.
        /// </summary>
        private readonly Dictionary<string, LineProfile> lines = new Dictionary<string, LineProfile>();
        private readonly object sync = new object();

        public string ServiceName => nameof(ProfileService);

        public bool IsEnabled => this.EnabledLevels != ProfilerLevel.None;

        /// <summary>Profiles are only kept on this computer.</summary>
        public bool IsRemoteEnabled => false;

        /// <summary>The window showing the profiler messages; set by the user interface when it shows one.</summary>
        public IProfilingViewer Viewer { get; set; }

        /// <summary>
        /// Read from the options at each access, so a change of debug level takes effect on the
        /// next call; without options nothing is enabled. PROFILER gives everything, Debug a fixed
        /// set of five levels, and Warning only Minimal and Warning.
        /// </summary>
        private ProfilerLevel EnabledLevels
        {
            get
            {
                var options = OptionManager.Options;
                if (options == null)
                {
                    return ProfilerLevel.None;
                }

                if (options.IsDebugLevel(DebugLevel.PROFILER))
                {
                    return ProfilerLevel.All;
                }

                if (options.IsDebugLevel(DebugLevel.Debug))
                {
                    return ProfilerLevel.Minimal | ProfilerLevel.Normal | ProfilerLevel.Warning | ProfilerLevel.Configuration | ProfilerLevel.Debug;
                }

                return options.IsDebugLevel(DebugLevel.Warning) ? ProfilerLevel.Minimal | ProfilerLevel.Warning : ProfilerLevel.None;
            }
        }

        /// <summary>
        /// Every bit of level must be enabled: asking for Minimal | Normal while only Minimal is on
        /// returns false, and None is always false.
        /// </summary>
        public bool IsProfilerLevel(ProfilerLevel level)
        {
            return level != ProfilerLevel.None && (this.EnabledLevels & level) == level;
        }

        public void LogDebug(string text, ProfilerLevel level = ProfilerLevel.Normal)
        {
            if (this.IsProfilerLevel(level))
            {
                // Whatever the category, the text goes to the log under the PROFILER debug level.
                LogManager.LogDebug(text, DebugLevel.PROFILER, true);
            }
        }

        public void ShowProfileTime(string name)
        {
            Stopwatch watch;
            lock (this.sync)
            {
                this.profiles.TryGetValue(name, out watch);
            }

            // Reports a running timing without stopping it; an unknown or already stopped name
            // logs nothing.
            if (watch != null)
            {
                this.LogDebug(string.Format("{0}: {1} ms", name, watch.ElapsedMilliseconds));
            }
        }

        public void ShowProfiles()
        {
            List<string> report;
            lock (this.sync)
            {
                // The snapshot is taken inside the lock so that the logging below runs without
                // holding it.
                report = this.profiles.Select(p => string.Format("{0}: {1} ms{2}", p.Key, p.Value.ElapsedMilliseconds, p.Value.IsRunning ? " (running)" : string.Empty))
                    .Concat(this.lines.Select(l => string.Format("{0}: {1} calls, {2} ms", l.Key, l.Value.Count, l.Value.Total.ElapsedMilliseconds)))
                    .ToList();
            }

            foreach (string line in report)
            {
                // Written only when the enabled levels include Profiler.
                this.LogDebug(line, ProfilerLevel.Profiler);
            }
        }

        /// <summary>Shows what the profiler wrote: the debug log file, in the desktop's text viewer.</summary>
        public void ShowViewer()
        {
            string fileName = Kernel.FileService.LogDebugFileName;
            if (string.IsNullOrEmpty(fileName) || !System.IO.File.Exists(fileName))
            {
                return;
            }

            try
            {
                // The path is wrapped in double quotes so a name with spaces stays one argument; a
                // missing xdg-open only ends up in the debug log.
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + fileName + "\"") { UseShellExecute = false });
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        public void StartProfile(string name)
        {
            lock (this.sync)
            {
                // Starting a name that is already running replaces its stopwatch and discards the
                // earlier time.
                this.profiles[name] = Stopwatch.StartNew();
            }
        }

        public void StopProfile(string name, bool debugOnly)
        {
            Stopwatch watch;
            lock (this.sync)
            {
                if (!this.profiles.TryGetValue(name, out watch))
                {
                    return;
                }

                this.profiles.Remove(name);
            }

            watch.Stop();
            // A debugOnly timing is written only at the Debug category, any other at Normal.
            this.LogDebug(string.Format("{0}: {1} ms", name, watch.ElapsedMilliseconds), debugOnly ? ProfilerLevel.Debug : ProfilerLevel.Normal);
        }

        public void StartProfileLine(string name)
        {
            lock (this.sync)
            {
                if (!this.lines.TryGetValue(name, out LineProfile line))
                {
                    this.lines[name] = line = new LineProfile();
                }

                // The count rises on every start, and Stopwatch.Start resumes from the time
                // already accumulated, so Total sums all pairs. A start while already running adds
                // to Count but does not start a second clock.
                line.Count++;
                line.Total.Start();
            }
        }

        public void StopProfileLine(string name)
        {
            lock (this.sync)
            {
                if (this.lines.TryGetValue(name, out LineProfile line))
                {
                    // A stop for a name that was never started does nothing.
                    line.Total.Stop();
                }
            }
        }

        private class LineProfile
        {
            public int Count;
            public readonly Stopwatch Total = new Stopwatch();
        }
    }
}
