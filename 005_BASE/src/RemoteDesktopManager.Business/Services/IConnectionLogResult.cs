/*
 * Read-only result exposing a canceled flag and two strings: Message and TicketNumber.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IConnectionLogResult
    {
        bool Canceled { get; }
        string Message { get; }
        string TicketNumber { get; }
    }
}
