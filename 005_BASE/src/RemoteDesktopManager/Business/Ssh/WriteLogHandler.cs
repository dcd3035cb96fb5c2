/*
 * Callback type that receives a single log message as a string.
 */
namespace Daldevel.RemoteDesktopManager.Business.Ssh
{
    public delegate void WriteLogHandler(string message);
}
