/*
 * Answers whether a connection type descriptor is supported by asking the registered
 * ISupportService, which is looked up again on every call rather than kept in a field.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered ISupportService (see ServiceContainer).
    public static class SupportService
    {
        public static ISupportService Instance => ServiceContainer.Resolve<ISupportService>();

        public static bool IsSupported(IConnectionTypeDescriptor descriptor) => Instance.IsSupported(descriptor);
    }
}
