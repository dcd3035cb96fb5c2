using Gtk;

namespace Client.Views.Controls.Sessions
{
    /// <summary>
    /// Stands in for the Wayk Now remote screen: Wayk Now sessions need the vendor's native Wayk Now library, which
    /// neither this edition nor Debian provides, so the control says so instead of showing the remote desktop.
    /// </summary>
    public class WaykControl : EventBox
    {
        public WaykControl(string entryName)
        {
            this.Name = "waykControl";
            var label = new Label(string.Format("Wayk Now sessions need the Wayk Now native library, which this edition does not include.\n{0} cannot be opened here.", entryName))
            {
                Name = "lblWaykNotAvailable",
                Justify = Justification.Center,
                Wrap = true
            };
            this.Add(label);
            this.ShowAll();
        }

        /// <summary>Never connected: there is no Wayk Now library to connect with.</summary>
        public bool IsConnected => false;
    }
}
