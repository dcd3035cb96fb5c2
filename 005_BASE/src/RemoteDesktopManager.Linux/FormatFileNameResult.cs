namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The file name made for a session recording.</summary>
    public class FormatFileNameResult
    {
        public FormatFileNameResult(string filePath, bool success, bool cancelled)
        {
            FilePath = filePath;
            Success = success;
            Cancelled = cancelled;
        }

        /// <summary>The user cancelled the prompt for the name.</summary>
        public bool Cancelled { get; }

        public string FilePath { get; }

        public bool Success { get; }
    }
}
