using System;
using System.Diagnostics;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Short notices outside the windows: through the tray notifier when the user interface registered one, else as a
    /// desktop notification (notify-send); the notice is also written to the debug log.
    /// </summary>
    public class UserNotificationService : IUserNotificationService
    {
        public string ServiceName => nameof(UserNotificationService);

        public void ShowStatusToolTip(string title, string message, IImage image)
        {
            LogManager.LogDebug((title ?? string.Empty) + ": " + (message ?? string.Empty), DebugLevel.Info);
            var tray = ServiceContainer.TryResolve<ITrayNotifierService>();
            if (tray != null)
            {
                tray.ShowStatusToolTip(title, message, image);
                return;
            }

            try
            {
                var start = new ProcessStartInfo("notify-send", Quote(title) + " " + Quote(message)) { UseShellExecute = false, CreateNoWindow = true };
                using (Process.Start(start))
                {
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        private static string Quote(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
