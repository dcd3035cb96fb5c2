namespace Core
{
    /// <summary>A window that shows debug and profiler messages as they are logged.</summary>
    public interface IProfilingViewer
    {
        bool Visible { get; }

        /// <summary>
        /// Debug and profiler messages come through two separate methods, each taking one text.
        /// </summary>
        void LogDebug(string text);

        void LogProfiler(string text);
    }
}
