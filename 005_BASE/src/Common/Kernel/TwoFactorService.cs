/*
 * Finds the descriptor for a two-factor authentication type and checks a TwoFactorInfo against a
 * data source. Both go through the registered ITwoFactorService, which is looked up again on every
 * call.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered ITwoFactorService (see ServiceContainer).
    public static class TwoFactorService
    {
        public static ITwoFactorService Instance => ServiceContainer.Resolve<ITwoFactorService>();

        /// <summary>
        /// The lookup key is the TwoFactorAuthenticationType value; what comes back for a type with
        /// no descriptor is decided by the service.
        /// </summary>
        public static BaseTwoFactorDescriptor Find(TwoFactorAuthenticationType authenticationType) => Instance.Find(authenticationType);

        public static bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource) => Instance.ValidateDataSourceMode(info, dataSource);
    }
}
