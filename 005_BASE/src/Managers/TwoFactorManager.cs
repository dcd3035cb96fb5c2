using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The kinds of second factor (every <see cref="BaseTwoFactorDescriptor"/> class of the program) and the check of a factor.</summary>
    public static class TwoFactorManager
    {
        private static readonly Lazy<BaseTwoFactorDescriptor[]> descriptors = new Lazy<BaseTwoFactorDescriptor[]>(TypeDescriptorRegistry.CreateDescriptors<BaseTwoFactorDescriptor>);

        public static BaseTwoFactorDescriptor[] Descriptors => descriptors.Value;

        public static BaseTwoFactorDescriptor Find(TwoFactorAuthenticationType authenticationType)
        {
            return Descriptors.FirstOrDefault(d => d.AuthenticationType == authenticationType);
        }

        public static BaseTwoFactorDescriptor FindByName(string name)
        {
            return Descriptors.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(d.AuthenticationType.ToString(), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>True when the data source needs no second factor or the user gave it.</summary>
        public static bool ValidateDataSourceMode(TwoFactorInfo info, BaseConnectionDataSource dataSource)
        {
            if (info == null || !info.IsAvailable)
            {
                return true;
            }

            BaseTwoFactorDescriptor descriptor = Find(info.AuthenticationType);
            return descriptor != null && descriptor.ValidateDataSourceMode(info, dataSource);
        }

        /// <summary>True when the user of a server data source needs no second factor or gave it.</summary>
        public static bool ValidateServerMode(TwoFactorInfo info)
        {
            if (info == null || !info.IsAvailable)
            {
                return true;
            }

            BaseTwoFactorDescriptor descriptor = Find(info.AuthenticationType);
            return descriptor != null && descriptor.ValidateServerMode(info);
        }
    }
}
