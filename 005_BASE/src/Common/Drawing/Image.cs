using System;
using Core.Graphics;
using Gdk;

namespace Daldevel.Drawing
{
    // An image held as a Gdk.Pixbuf; converts to and from Pixbuf so that it can be set on GTK widgets.
    public class Image : IImage, INativeImage
    {
        public Image(Pixbuf pixbuf)
        {
            this.Pixbuf = pixbuf ?? throw new ArgumentNullException(nameof(pixbuf));
        }

        public Pixbuf Pixbuf { get; }

        public object NativeImage => this.Pixbuf;

        public static Image FromIImage(IImage image)
        {
            switch (image)
            {
                case null:
                    return null;
                case Image drawingImage:
                    return drawingImage;
                case INativeImage native when native.NativeImage is Pixbuf pixbuf:
                    return new Image(pixbuf);
                default:
                    throw new NotSupportedException("Image of type " + image.GetType().FullName + " has no Pixbuf.");
            }
        }

        // Decodes PNG, JPEG, GIF, BMP, SVG, ... bytes (whatever gdk-pixbuf loaders handle).
        public static Image FromBytes(byte[] bytes)
        {
            return bytes == null || bytes.Length == 0 ? null : new Image(new Pixbuf(bytes));
        }

        public static implicit operator Pixbuf(Image image)
        {
            return image?.Pixbuf;
        }

        public static implicit operator Image(Pixbuf pixbuf)
        {
            return pixbuf == null ? null : new Image(pixbuf);
        }
    }
}
