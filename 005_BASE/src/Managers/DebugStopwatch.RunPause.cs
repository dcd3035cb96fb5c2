namespace Daldevel.RemoteDesktopManager.Managers
{
    public partial class DebugStopwatch
    {
        /// <summary>
        /// Resumes timing (a profiler summing the time of one step over many loop turns); with
        /// <paramref name="restart"/>, the time summed so far is dropped first.
        /// </summary>
        public void Run(bool restart = false)
        {
            if (restart)
            {
                // Reset zeroes the summed time and stops the watch.
                stopwatch.Reset();
            }

            // Without a restart, the new interval is added to the time already summed.
            Start();
        }

        /// <summary>Pauses timing until the next <see cref="Run"/>.</summary>
        public void Pause()
        {
            Stop();
        }
    }
}
