/*
 * Extends the generic connection-type service for session tool types and descriptors. It adds
 * per-connection queries: default macro and script tool visibility, quick script support and
 * message, and a type ID from a type and subtype.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISessionToolTypeService : IBaseConnectionTypeService<SessionToolConnectionType, SessionToolConnectionTypeDescriptor>
    {
        MacroScriptToolVisibility GetDefaultVisibility(Connection sessionToolConnection);
        QuickScriptMessage GetQuickScriptMessage(Connection connection);
        string GetTypeID(SessionToolConnectionType connectionType, string connectionSubType);
        bool IsQuickScriptSupported(Connection connection);
    }
}
