namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Core.Graphics;

    // Static access to the registered IBitmapWrapperFactory (see ServiceContainer).
    public static class BitmapWrapperFactory
    {
        public static IBitmapWrapperFactory Instance => ServiceContainer.Resolve<IBitmapWrapperFactory>();

        public static IImage Create(byte[] bytes) => Instance.Create(bytes);
    }
}
