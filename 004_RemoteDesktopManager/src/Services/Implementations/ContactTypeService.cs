/*
 * Passes the contact type descriptors and lookups through to ContactTypeManager. The explicit
 * interface property returns the same array typed as the base descriptor interface, so generic
 * IBaseConnectionTypeService callers see it as well.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The contact entry types (see <see cref="ContactTypeManager"/>).</summary>
    public class ContactTypeService : IContactTypeService
    {
        public string ServiceName => nameof(ContactTypeService);

        public ContactTypeDescriptor[] Descriptors => ContactTypeManager.Descriptors;

        IConnectionTypeDescriptor[] IBaseConnectionTypeService.Descriptors => this.Descriptors;

        public ContactTypeDescriptor Find(ContactConnectionType connectionType, string connectionSubType)
        {
            return ContactTypeManager.Find(connectionType, connectionSubType);
        }
    }
}
