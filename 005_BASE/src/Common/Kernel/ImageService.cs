/*
 * Fetches entry images through the registered IImageService. GetSmallImage and GetLargeImage take
 * a Connection and return an IImage, which GetImageBytes can turn into a byte array, so the calls
 * chain.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Core.Graphics;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IImageService (see ServiceContainer).
    public static class ImageService
    {
        public static IImageService Instance => ServiceContainer.Resolve<IImageService>();

        public static byte[] GetImageBytes(IImage image) => Instance.GetImageBytes(image);

        public static IImage GetLargeImage(Connection connection) => Instance.GetLargeImage(connection);

        public static IImage GetSmallImage(Connection connection) => Instance.GetSmallImage(connection);
    }
}
