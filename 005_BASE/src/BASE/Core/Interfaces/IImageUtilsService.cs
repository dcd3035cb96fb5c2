using System.Drawing.Imaging;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Image work that needs the client's native images: size, loading, encoding, resizing.</summary>
    public interface IImageUtilsService : IService
    {
        void GetImageDimensions(IImage image, out int width, out int height);

        IImage GetImageFromBytes(byte[] bytes);

        string ImageToBase64(IImage image, ImageFormat format);

        IImage ResizeImage(IImage srcImage, int newWidth, int newHeight);
    }
}
