/*
 * Declares tray notifications: a trial notice and a status tooltip built from a title, a message
 * and an image.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITrayNotifierService : IService
    {
        void NotifyTrial();

        void ShowStatusToolTip(string title, string message, Core.Graphics.IImage image);
    }
}
