using Client.Interfaces;
using Gdk;

namespace Client
{
    // A picture of an opened session for the thumbnails overview; a session shown live elsewhere has no picture.
    public class ThumbnailInfo
    {
        public ThumbnailInfo(IEmbeddedView controller, Pixbuf image)
        {
            this.Controller = controller;
            this.Image = image;
        }

        public ThumbnailInfo(IEmbeddedView controller, bool isDetached)
        {
            this.Controller = controller;
            this.IsDetached = isDetached;
        }

        public IEmbeddedView Controller { get; }

        public Pixbuf Image { get; }

        public bool IsDetached { get; }
    }
}
