using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The contact entry types.</summary>
    public interface IContactTypeService : IBaseConnectionTypeService<ContactConnectionType, ContactTypeDescriptor>
    {
    }
}
