namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered ICyberArkAimService (see ServiceContainer); the built-in REST client when
    // start-up registered none.
    public static class CyberArkAimService
    {
        private static readonly ICyberArkAimService builtIn = new CyberArkAimRestService();

        public static ICyberArkAimService Instance => ServiceContainer.TryResolve<ICyberArkAimService>() ?? builtIn;

        public static CyberArkAimPasswordResult GetPassword(CyberArkAimParameter parameter) => Instance.GetPassword(parameter);
    }
}
