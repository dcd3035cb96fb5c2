using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Short notices to the user outside of any window (desktop notification).</summary>
    public interface IUserNotificationService : IService
    {
        void ShowStatusToolTip(string title, string message, IImage image);
    }
}
