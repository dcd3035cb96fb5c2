/*
 * Answers whether a connection type descriptor is supported or can be added, and whether a subtype
 * string is supported.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISupportService : IService
    {
        bool IsAddSupport(IConnectionTypeDescriptor descriptor);
        bool IsSubTypeSupported(string subType);
        bool IsSupported(IConnectionTypeDescriptor descriptor);
    }
}
