/*
 * Exposes one read-write Visible flag for the tray icon.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITrayiconService : IService
    {
        bool Visible { get; set; }
    }
}
