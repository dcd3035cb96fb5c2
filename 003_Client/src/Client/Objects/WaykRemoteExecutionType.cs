namespace Daldevel.RemoteDesktopManager
{
    /// <summary>How a Wayk Now session runs a command on the remote computer.</summary>
    public enum WaykRemoteExecutionType
    {
        /// <summary>Starts the program, without output.</summary>
        Run = 0,
        /// <summary>Runs the command in the command interpreter (cmd.exe), with its output.</summary>
        Cmd = 1,
        /// <summary>Runs the command in PowerShell, with its output.</summary>
        PowerShell = 2,
    }
}
