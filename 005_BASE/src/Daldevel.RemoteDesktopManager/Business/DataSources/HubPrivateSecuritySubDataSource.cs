/*
 * Variant of the Hub security sub data source for the private vault. GetUser fetches the current
 * user from Hub and sets IsAdministrator to true on the returned entity before handing it back. On
 * a handled ApiException it returns null.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Hub.Clients;


namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPrivateSecuritySubDataSource : HubSecuritySubDataSource
    {
        public override UserEntity GetUser()
        {
            try
            {
                UserEntity currentUser = DaldevelHubDataSourceManager.GetCurrentUser(Parent.ID);
                // The flag is changed on the entity returned by Hub, for every caller of this
                // method.
                currentUser.UserSecurity.IsAdministrator = true;
                return currentUser;
            }
            catch (ApiException e)
            {
                HandleApiException(e);
            }
            
            return null;
        }

        /// <summary>
        /// Redeclared because the base class's HandleApiException is private and cannot be reached
        /// from here.
        /// </summary>
        private void HandleApiException(ApiException e)
        {
            if (Parent is IHubApiExceptionHandler hubApiExceptionHandler)
            {
                hubApiExceptionHandler.HandleApiException(e);
            }
        }
    }
}
