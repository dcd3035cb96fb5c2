/*
 * Clears the second factor: Configure resets the type to None, empties the key, clears both flags
 * and always returns true. Validation always passes, so log on asks nothing more.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>No second factor.</summary>
    public class NoneTwoFactorDescriptor : BaseTwoFactorDescriptor
    {
        public override TwoFactorAuthenticationType AuthenticationType => TwoFactorAuthenticationType.None;

        public override string Name => "None";

        public override bool Configure(TwoFactorInfo info, ISecurityManager manager, Guid userId)
        {
            info.AuthenticationType = TwoFactorAuthenticationType.None;
            info.Key = string.Empty;
            info.IsConfigured = false;
            info.IsPreConfigured = false;
            return true;
        }

        public override bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
        {
            // Neither argument is read.
            return true;
        }
    }
}
