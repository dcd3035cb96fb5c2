/*
 * Gives an entry's small or large image, and the bytes of any image.
 */
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    // The images of entries.
    public interface IImageService : IService
    {
        byte[] GetImageBytes(IImage image);

        IImage GetLargeImage(Connection connection);

        IImage GetSmallImage(Connection connection);
    }
}
