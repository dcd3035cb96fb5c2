/*
 * Passes credential type descriptors and lookups through to CredentialTypeManager. The class
 * implements the generic IBaseConnectionTypeService directly, and its explicit property returns
 * the same descriptor array through the base descriptor interface.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The credential entry types (see <see cref="CredentialTypeManager"/>).</summary>
    public class CredentialTypeService : IBaseConnectionTypeService<CredentialResolverConnectionType, CredentialResolverConnectionTypeDescriptor>
    {
        public string ServiceName => nameof(CredentialTypeService);

        public CredentialResolverConnectionTypeDescriptor[] Descriptors => CredentialTypeManager.Descriptors;

        IConnectionTypeDescriptor[] IBaseConnectionTypeService.Descriptors => this.Descriptors;

        public CredentialResolverConnectionTypeDescriptor Find(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            return CredentialTypeManager.Find(connectionType, connectionSubType);
        }
    }
}
