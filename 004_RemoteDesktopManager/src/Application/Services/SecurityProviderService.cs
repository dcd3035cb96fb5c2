/*
 * Makes SecurityProviderManager's current provider and its full provider array available through
 * ISecurityProviderService. Each property reads the manager on every access, so nothing is held in
 * this class.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public partial class SecurityProviderService : ISecurityProviderService
    {
        #region ISecurityProviderService Members

        public ISecurityProvider Provider
        {
            get { return Managers.SecurityProviderManager.Provider; }
        }

        public ISecurityProvider[] Providers
        {
            get { return Managers.SecurityProviderManager.Providers; }
        }

        #endregion

        #region IService Members

        public string ServiceName { get { return "SecurityProviderService"; } }

        #endregion
    }
}
