/*
 * Implements image helpers over GDK Pixbuf, going through the native image where needed and
 * handing other work to ImageUtils.
 */
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using System.Drawing.Imaging;
using Daldevel.Graphics;
using Daldevel.Utils;
using Core.Graphics;
using Image = Daldevel.Drawing.Image;

namespace Client
{
    public class ImageUtilsService : IImageUtilsService
    {
        public string ServiceName => "ImageUtilsService";

        public void GetImageDimensions(IImage image, out int width, out int height)
        {
            // Both values stay zero unless the image wraps a Pixbuf. For example, a non-native
            // IImage reports 0 by 0.
            width = height = 0;
            if (image is INativeImage nativeImageWrapper && nativeImageWrapper.NativeImage is Pixbuf nativeImage)
            {
                width = nativeImage.Width;
                height = nativeImage.Height;
            }
        }

        public IImage GetImageFromBytes(byte[] bytes)
        {
            // The Pixbuf constructor decodes the bytes, and the cast turns the Pixbuf into the
            // library's Image type.
            return (Image)new Pixbuf(bytes);
        }

        public string ImageToBase64(IImage image, ImageFormat format)
        {
            return ImageUtils.ImageToBase64(image, format);
        }

        public IImage ResizeImage(IImage srcImage, int newWidth, int newHeight)
        {
            // The source is turned into a Pixbuf first so that ImageUtils resizes native pixels.
            return ImageUtils.ResizeImage((Image)srcImage.ToPixbuf(), newWidth, newHeight);
        }
    }
}
