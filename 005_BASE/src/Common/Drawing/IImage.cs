namespace Core.Graphics
{
    // An image of the program, whatever toolkit draws it (here a Gdk.Pixbuf behind Daldevel.Drawing.Image).
    public interface IImage
    {
    }

    // An image that wraps a toolkit image object.
    public interface INativeImage
    {
        object NativeImage { get; }
    }

    public interface IBitmapWrapperFactory
    {
        IImage Create(byte[] bytes);
    }
}
