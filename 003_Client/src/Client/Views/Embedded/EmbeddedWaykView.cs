using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Gtk;

namespace Client.Views.Embedded
{
    // Stands in for the Wayk Now session view: Wayk Now needs its native library, which this Linux edition does not
    // have, so the tab says so instead of showing a remote screen.
    public class EmbeddedWaykView : BaseEmbeddedView
    {
        public EmbeddedWaykView(EmbeddedConnectionResult result) : base(result)
        {
            var label = new Label(string.Format("Wayk Now sessions need the Wayk Now native library, which this edition does not include.\n{0} cannot be opened here.", this.Connection?.Name))
            {
                Name = "lblWaykNotAvailable",
                Justify = Justification.Center,
                Wrap = true
            };
            this.Add(label);
            this.ShowAll();
        }

        public override bool Connected => false;
    }
}
