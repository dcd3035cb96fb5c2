using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Gtk;

namespace Client.Views.Embedded
{
    // Stands in for the Wayk Now session view: Wayk Now needs its native library, which this Linux edition does not
    // have, so the tab (a WaykControl) says so instead of showing a remote screen.
    public class EmbeddedWaykView : BaseEmbeddedView
    {
        public EmbeddedWaykView(EmbeddedConnectionResult result) : base(result)
        {
            this.Add(new Client.Views.Controls.Sessions.WaykControl(this.Connection?.Name));
            this.ShowAll();
        }

        public override bool Connected => false;
    }
}
