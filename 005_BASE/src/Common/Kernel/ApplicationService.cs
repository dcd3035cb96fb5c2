/*
 * Reads application facts from the registered IApplicationService. Each property resolves the
 * service on access and has only a getter, so nothing here can change them.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;
    using System;

    // Static access to the registered IApplicationService (see ServiceContainer).
    public static class ApplicationService
    {
        public static IApplicationService Instance => ServiceContainer.Resolve<IApplicationService>();

        /// <summary>
        /// Each read resolves and asks the service again; the value is not kept here.
        /// </summary>
        public static string ApplicationName
        {
            get => Instance.ApplicationName;
        }

        public static IApplicationDescriptor Descriptor
        {
            get => Instance.Descriptor;
        }

        public static bool Is64Bit
        {
            get => Instance.Is64Bit;
        }

        public static string Version
        {
            get => Instance.Version;
        }

        public static bool IsDVLSConsole
        {
            get => Instance.IsDVLSConsole;
        }
    }
}
