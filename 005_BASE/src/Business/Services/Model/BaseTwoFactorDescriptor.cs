using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One kind of second factor (Google Authenticator, Yubikey, Duo): how it is configured for a data source or a
    /// user and how a log on is checked with it. The kinds are listed by the two-factor service.
    /// </summary>
    public abstract class BaseTwoFactorDescriptor
    {
        public abstract TwoFactorAuthenticationType AuthenticationType { get; }

        public abstract string Name { get; }

        /// <summary>Sets up the factor: fills <paramref name="info"/>; false when the user cancels.</summary>
        public abstract bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userId);

        /// <summary>Asks for and checks the factor when a data source protected by it is opened.</summary>
        public abstract bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource);

        /// <summary>Checks the factor of a user logging on to a server data source.</summary>
        public virtual bool ValidateServerMode(TwoFactorInfo info)
        {
            return this.ValidateDataSourceMode(info, null);
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
