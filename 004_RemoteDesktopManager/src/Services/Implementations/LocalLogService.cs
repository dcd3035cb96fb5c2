using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The local log kept in a database (see <see cref="LocalLogManager"/>).</summary>
    public class LocalLogService : ILocalLogService
    {
        public string ServiceName => nameof(LocalLogService);

        public void InsertLog(LocalLogType logType, string logMessage)
        {
            LocalLogManager.InsertLog(logType, logMessage);
        }
    }
}
