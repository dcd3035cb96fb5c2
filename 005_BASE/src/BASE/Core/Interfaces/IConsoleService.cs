namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Whether the program runs as a command-line console (no windows).</summary>
    public interface IConsoleService : IService
    {
        bool ConsoleMode { get; }
    }
}
