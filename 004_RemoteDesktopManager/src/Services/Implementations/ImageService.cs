/*
 * Returns entry images and encodes them as PNG. The large image is loaded on demand through
 * ImageManager and falls back to the application image, while the small image is left entirely to
 * ImageManager.
 */
using Core.Graphics;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    // The images of entries (their own, or their type's) and their PNG bytes.
    public class ImageService : IImageService
    {
        public string ServiceName => nameof(ImageService);

        public byte[] GetImageBytes(IImage image)
        {
            // The image is converted to a pixbuf and encoded as PNG. A null image gives null, not
            // an empty array.
            return image == null ? null : image.ToPixbuf().SaveToBuffer("png");
        }

        public IImage GetLargeImage(Connection connection)
        {
            if (connection == null)
                return ImageResources.ApplicationLarge;

            // The image is loaded only when missing, so later calls reuse what the entry holds. If
            // loading sets nothing, the application image is returned.
            if (connection.LargeImage == null)
                ImageManager.LoadConnectionImages(new[] { connection });

            return connection.LargeImage ?? ImageResources.ApplicationLarge;
        }

        public IImage GetSmallImage(Connection connection) => ImageManager.GetSmallImage(connection);
    }
}
