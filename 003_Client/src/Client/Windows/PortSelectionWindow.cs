/*
 * Dialog that shows a fixed default port beside an editable port. It answers Apply for Save,
 * Accept for using the default and Cancel for cancelling. Port holds the last positive value
 * entered.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Presenters;
using Gtk;

namespace Client.Windows
{
    public class PortSelectionWindow: BaseModalDialog
    {
        public PortSelectionWindow (int defaultPort, int port) : this(defaultPort, port, BuilderHelper.CreateBuilder("Windows.PortSelectionWindow")) { }

        PortSelectionWindow (int defaultPort, int port, Builder builder) : base(builder.GetObject("PortSelectionWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Port = port;
            DefaultPort = defaultPort;
            sbPort.Value = Port;
            sbDefaultPort.Value = DefaultPort;
            // The default port is shown for reference only and cannot be edited.
            sbDefaultPort.Sensitive = false;
        }

        [Builder.Object] readonly SpinButton sbPort;
        [Builder.Object] readonly SpinButton sbDefaultPort;

        public int DefaultPort { get; }
        public int Port { get; private set; }

        public void Cancel(object sender, System.EventArgs args)
        {
            Respond(ResponseType.Cancel);

            Hide();
        }

        public void Save(object sender, System.EventArgs args)
        {
            Respond(ResponseType.Apply);

            Hide();
        }

        private void UseDefault(object sender, System.EventArgs args)
        {
            Respond(ResponseType.Accept);

            Hide();
        }

        private void ValueChaged(object sender, System.EventArgs args)
        {
            // Non-positive entries are rejected by writing back the last kept value. For example,
            // with Port at 3389, typing 0 resets the spin button to 3389.
            if (sbPort.Value > 0)
                Port = sbPort.ValueAsInt;
            else
                sbPort.Value = Port;
        }
    }
}
