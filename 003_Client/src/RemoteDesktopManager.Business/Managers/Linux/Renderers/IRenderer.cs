/*
 * Contract for a renderer that is initialized with a memory buffer and a size, takes updated
 * rectangles, has a settable float Zoom, and gives Gdk Pixbuf thumbnails.
 */
using Daldevel.NativeSessions;
using Gdk;

namespace Daldevel.RemoteDesktopManager.Renderers
{
    public interface IRenderer
    {
        IMemoryBuffer MemoryBuffer { get; }
        float Zoom { get; set; }

        Pixbuf GetThumbnail(int width, int height);
        void Initialize(IMemoryBuffer memoryBuffer, int width, int height);
        void RegionUpdated(Rectangle rect);
        (int, int) ScaleInput(int x, int y);
    }
}
