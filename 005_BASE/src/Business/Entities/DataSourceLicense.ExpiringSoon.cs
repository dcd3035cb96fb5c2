using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class DataSourceLicense
    {
        private const int ExpiringSoonDays = 30;

        /// <summary>True when the licence ends within the next 30 days.</summary>
        public bool ExpiringSoon
        {
            get
            {
                DateTime? expiration = RegistrationManager.GetExpirationDateFromSerial(this.Serial, true);
                // Already expired (before now) is not "soon", and a serial with no readable date
                // never is. For example, 29 days left gives true and exactly 30 days gives false.
                return expiration.HasValue && expiration.Value >= DateTime.Now && expiration.Value < DateTime.Now.AddDays(ExpiringSoonDays);
            }
        }

        /// <summary>True when the licence's serial can no longer be used.</summary>
        public bool IsExpired => RegistrationManager.IsExpired(this.Serial);
    }
}
