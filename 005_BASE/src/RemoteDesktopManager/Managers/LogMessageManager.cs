
/*
 * Fetches the server log entries that match a given filter, returned as an array.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public interface ILogMessageManager
	{
		LogMessageEntity[] GetServerLogs(LogServerFilter filter);
	}
}
