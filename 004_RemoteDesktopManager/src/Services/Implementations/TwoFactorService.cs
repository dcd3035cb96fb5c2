/*
 * Passes every member straight to the static TwoFactorManager. This makes the two-factor
 * descriptors, their lookup by type or by name, and the checks of a factor in data source or
 * server mode reachable through the service interface.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The kinds of second factor and the check of a factor (see <see cref="TwoFactorManager"/>).</summary>
    public class TwoFactorService : ITwoFactorService
    {
        public string ServiceName => nameof(TwoFactorService);

        public BaseTwoFactorDescriptor[] Descriptors => TwoFactorManager.Descriptors;

        public BaseTwoFactorDescriptor Find(TwoFactorAuthenticationType authenticationType)
        {
            return TwoFactorManager.Find(authenticationType);
        }

        public BaseTwoFactorDescriptor FindByName(string name)
        {
            return TwoFactorManager.FindByName(name);
        }

        /// <summary>
        /// The boolean comes unchanged from TwoFactorManager; neither validation call adds a check
        /// of its own.
        /// </summary>
        public bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
        {
            return TwoFactorManager.ValidateDataSourceMode(info, dataSource);
        }

        public bool ValidateServerMode(TwoFactorInfo info)
        {
            return TwoFactorManager.ValidateServerMode(info);
        }
    }
}
