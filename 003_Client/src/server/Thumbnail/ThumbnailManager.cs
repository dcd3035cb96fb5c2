/*
 * Collects thumbnails of embedded views and relays view open and close notifications to
 * subscribers through static events.
 */
using System.Collections.Generic;
using System.Linq;
using Client;
using Client.Interfaces;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class ThumbnailManager
    {
        public delegate void ThumbnailNotification(IEmbeddedView view);

        public static bool CaptureThumbnails { get; set; }

        public static event ThumbnailNotification OnClosed;

        public static event ThumbnailNotification OnOpened;

        public static ThumbnailInfo[] GetThumbnails(int width, int height)
        {
            var result = new List<ThumbnailInfo>();
            // With capture off an empty array is returned. Otherwise there is one thumbnail at the
            // requested size for each embedded view that has a connection.
            if (!CaptureThumbnails)
                return result.ToArray();

            foreach (var view in EmbeddedViewManager.Children.Where(container => container.Connection != null))
            {
                result.Add(view.GetThumbnail(width, height));
            }

            return result.ToArray();
        }

        public static void RefreshThumbnails()
        {
            if (!EmbeddedViewManager.IsThumbnailOverviewVisible)
                return;
        }

        public static void ViewClosed(IEmbeddedView view)
        {
            // The event is not raised when nobody has subscribed.
            OnClosed?.Invoke(view);
        }

        public static void ViewOpened(IEmbeddedView view)
        {
            OnOpened?.Invoke(view);
        }
    }
}
