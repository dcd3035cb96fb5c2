/*
 * Converts images that wrap a Gdk Pixbuf. ImageToBase64 encodes through PixbufType, which maps an
 * ImageFormat to a gdk-pixbuf type name, and ResizeImage scales the Pixbuf into a new image.
 */
using System;
using System.Drawing.Imaging;
using Core.Graphics;
using Gdk;

namespace Daldevel.Utils
{
    public static class ImageUtils
    {
        // The image encoded in the given format (PNG when gdk-pixbuf has no writer for it), as base 64.
        public static string ImageToBase64(IImage image, ImageFormat format)
        {
            Pixbuf pixbuf = (image as INativeImage)?.NativeImage as Pixbuf;
            // An image without a Pixbuf underneath gives null rather than an exception.
            if (pixbuf == null)
            {
                return null;
            }

            return Convert.ToBase64String(pixbuf.SaveToBuffer(PixbufType(format)));
        }

        public static IImage ResizeImage(Daldevel.Drawing.Image image, int newWidth, int newHeight)
        {
            if (image == null)
            {
                return null;
            }

            // Each size is raised to at least 1 pixel, so 0 by 50 becomes 1 by 50; the aspect
            // ratio is not kept.
            return new Daldevel.Drawing.Image(image.Pixbuf.ScaleSimple(Math.Max(1, newWidth), Math.Max(1, newHeight), InterpType.Bilinear));
        }

        private static string PixbufType(ImageFormat format)
        {
            // Formats are matched by Guid; null and any unmapped format fall back to PNG.
            if (format == null || format.Guid == ImageFormat.Png.Guid)
            {
                return "png";
            }

            if (format.Guid == ImageFormat.Jpeg.Guid)
            {
                return "jpeg";
            }

            if (format.Guid == ImageFormat.Bmp.Guid)
            {
                return "bmp";
            }

            if (format.Guid == ImageFormat.Icon.Guid)
            {
                return "ico";
            }

            if (format.Guid == ImageFormat.Tiff.Guid)
            {
                return "tiff";
            }

            return "png";
        }
    }
}
