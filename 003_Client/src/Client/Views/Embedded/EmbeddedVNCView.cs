using Client.Views.Controls.Sessions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Gtk;

namespace Client.Views.Embedded
{
    // A VNC session in a tab: the same gtk-vnc control as Apple Remote Desktop (gtk-vnc speaks both).
    public class EmbeddedVNCView : EmbeddedARDView
    {
        public EmbeddedVNCView(EmbeddedConnectionResult result) : base(result)
        {
        }
    }
}
