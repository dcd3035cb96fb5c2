/*
 * Declares access to two-factor descriptors, with lookup by authentication type or by name. It
 * also validates TwoFactorInfo in data-source mode or in server mode.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITwoFactorService : IService
    {
        BaseTwoFactorDescriptor[] Descriptors { get; }

        BaseTwoFactorDescriptor Find(TwoFactorAuthenticationType authenticationType);
        BaseTwoFactorDescriptor FindByName(string name);
        /// <summary>
        /// Data-source mode validation takes the data source alongside the info, while server mode
        /// needs only the info.
        /// </summary>
        bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource);
        bool ValidateServerMode(TwoFactorInfo info);
    }
}
