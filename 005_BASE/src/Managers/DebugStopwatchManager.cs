/*
 * Times blocks of work and sends the results, as indented text, to the profiler service. A
 * DebugStopwatch starts when it is built and can log its name first. On Dispose it stops, tells
 * its parent that one more inner run ended and, when logEnd is set, logs its time.
 * DebugStopwatchManager creates the stopwatches. It writes text only when the IProfileService
 * resolves from the service container, is enabled and accepts the level.
 */
using System;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Times a block of work for the profiler (see IProfileService): created in a using statement, it writes the time
    /// taken when disposed, or adds it to the stopwatch of an enclosing loop.
    /// </summary>
    public partial class DebugStopwatch : IDisposable
    {
        private readonly Stopwatch stopwatch = new Stopwatch();
        private readonly bool logEnd;
        /// <summary>
        /// Number of child stopwatches disposed with this one as their parent, shown by ToString.
        /// </summary>
        private int runs;

        internal DebugStopwatch(string name, DebugStopwatch parent, bool logStart, bool logEnd, ProfilerLevel level)
        {
            Name = name ?? string.Empty;
            Parent = parent;
            Level = level;
            this.logEnd = logEnd;
            if (logStart)
            {
                DebugStopwatchManager.Log(Name + " ...", Level);
            }

            stopwatch.Start();
        }

        /// <summary>How many items the timed work handled (written with the time).</summary>
        public int Count { get; set; }

        public TimeSpan Elapsed => stopwatch.Elapsed;

        public ProfilerLevel Level { get; }

        public string Name { get; }

        /// <summary>The stopwatch that sums the time of this one (a loop around it).</summary>
        public DebugStopwatch Parent { get; }

        public void Dispose()
        {
            // Stopped first so that the parent and the log both see the final time.
            Stop();
            if (Parent != null)
            {
                Parent.Add(Name, stopwatch.Elapsed);
            }

            if (logEnd)
            {
                DebugStopwatchManager.Log(ToString(), Level);
            }
        }

        /// <summary>
        /// Resumes without a reset, so Elapsed sums every period between Start and Stop.
        /// </summary>
        public void Start()
        {
            stopwatch.Start();
        }

        public void Stop()
        {
            stopwatch.Stop();
        }

        /// <summary>
        /// Example: Name "Load", 12.3456 ms, Count 5 and runs 3 give "Load: 12.346 ms (5 items) [3
        /// inner runs]". A zero Count or zero runs leaves its part out.
        /// </summary>
        public override string ToString()
        {
            string text = string.Format("{0}: {1:0.###} ms", Name, stopwatch.Elapsed.TotalMilliseconds);
            if (Count > 0)
            {
                text += string.Format(" ({0} items)", Count);
            }

            if (runs > 0)
            {
                text += string.Format(" [{0} inner runs]", runs);
            }

            return text;
        }

        private void Add(string name, TimeSpan elapsed)
        {
            // Counts one inner run, which ToString reports.
            runs++;
        }
    }

    public static class DebugStopwatchManager
    {
        /// <summary>
        /// True only when the service is registered and enabled.
        /// </summary>
        public static bool IsProfilingEnabled => ServiceContainer.TryResolve<IProfileService>()?.IsEnabled == true;

        public static DebugStopwatch Create(string name)
        {
            // No parent, no start line, an end line logged, at Normal level.
            return new DebugStopwatch(name, null, false, true, ProfilerLevel.Normal);
        }

        public static DebugStopwatch Create(string name, bool logEnd, ProfilerLevel level)
        {
            return new DebugStopwatch(name, null, false, logEnd, level);
        }

        public static DebugStopwatch Create(string name, DebugStopwatch parent, bool logStart, bool logEnd, ProfilerLevel level)
        {
            return new DebugStopwatch(name, parent, logStart, logEnd, level);
        }

        public static string IndentMessage(string message)
        {
            return message.IndentMessage();
        }

        internal static void Log(string text, ProfilerLevel level)
        {
            IProfileService profiler = ServiceContainer.TryResolve<IProfileService>();
            if (profiler != null && profiler.IsEnabled && profiler.IsProfilerLevel(level))
            {
                profiler.LogDebug(text.IndentMessage(), level);
            }
        }
    }
}
