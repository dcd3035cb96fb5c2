namespace RemoteDesktopManager.AddOn
{
    /// <summary>What running a session tool gave: whether it worked and its output or error message.</summary>
    public class ToolExecuteResult
    {
        public ToolExecuteResult(bool success, string output = null, int exitCode = 0)
        {
            this.Success = success;
            this.Output = output;
            this.ExitCode = exitCode;
        }

        public int ExitCode { get; }

        public string Output { get; }

        public bool Success { get; }
    }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A message a quick script sends to the session it runs on (a command typed in, a text shown).</summary>
    public class QuickScriptMessage
    {
        public QuickScriptMessage(string title, string message)
        {
            this.Title = title;
            this.Message = message;
        }

        public string Message { get; }

        public string Title { get; }
    }
}
