/*
 * Decodes image bytes into an IImage through Image.FromBytes, which gives null for null or empty
 * bytes.
 */
using Core.Graphics;

namespace Daldevel.Graphics
{
    public class BitmapWrapperFactory : IBitmapWrapperFactory
    {
        public IImage Create(byte[] bytes)
        {
            return Daldevel.Drawing.Image.FromBytes(bytes);
        }
    }
}
