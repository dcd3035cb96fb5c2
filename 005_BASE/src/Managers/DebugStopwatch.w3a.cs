namespace Daldevel.RemoteDesktopManager.Managers
{
    public partial class DebugStopwatch
    {
        /// <summary>Resumes timing (a profiler summing the time of one step over many loop turns).</summary>
        public void Run()
        {
            Start();
        }

        /// <summary>Pauses timing until the next <see cref="Run"/>.</summary>
        public void Pause()
        {
            Stop();
        }
    }
}
