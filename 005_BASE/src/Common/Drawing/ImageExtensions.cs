using Core.Graphics;
using Gdk;

namespace Daldevel.RemoteDesktopManager.Services
{
    public static class ImageExtensions
    {
        // The Pixbuf behind an image, for GTK widgets.
        public static Pixbuf ToPixbuf(this IImage image)
        {
            return image is INativeImage native ? native.NativeImage as Pixbuf : null;
        }
    }
}
