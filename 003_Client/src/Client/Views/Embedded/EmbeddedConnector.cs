using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    // Opens an entry in a tab (or an undocked window) of the main window: the connector creates the view, the
    // embedded view manager sets it up, connects it and shows it.
    public abstract class EmbeddedConnector : BaseConnector
    {
        public override ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode)
        {
            if (connection == null)
                return null;

            this.ApplyOpenConnectionMode(connection, openConnectionMode);
            var result = new EmbeddedConnectionResult(connection.ConnectionType, connection, openConnectionMode);

            IEmbeddedView frame = this.CreateFrame(result);
            if (frame == null)
                return null;

            IForm form = EmbeddedViewManager.Open(connection, frame, true, openConnectionMode, openConnectionMode == OpenConnectionMode.Undocked, null);
            if (form == null)
                return null;

            result.EmbeddedContainer = form;
            return result;
        }

        protected abstract IEmbeddedView CreateFrame(EmbeddedConnectionResult result);
    }
}
