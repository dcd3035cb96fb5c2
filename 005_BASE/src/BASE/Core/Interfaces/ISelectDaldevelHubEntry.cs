/*
 * Holds the Connection chosen in a selection and a canceled flag.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISelectDaldevelHubEntry
    {
        bool Canceled { get; }
        Connection SelectedEntry { get; }
    }
}
