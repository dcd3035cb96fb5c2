using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Whether the program runs as a console (see <see cref="ConsoleManager"/>).</summary>
    public class ConsoleService : IConsoleService
    {
        public string ServiceName => nameof(ConsoleService);

        public bool ConsoleMode => ConsoleManager.ConsoleMode;
    }
}
