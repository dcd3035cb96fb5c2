using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a connection editor parameters object.
    /// </summary>
    public interface IConnectionEditorParameters
    {
        /// <summary>
        /// Gets the connection.
        /// </summary>
        Connection Connection { get; }
    }
}
