/*
 * Groups the six asset pages of one connection into a notebook. Every page receives the same
 * Connection, so their Save methods all write into the same MetaInformation. Save visits the child
 * widgets in turn, and OptionChanged forwards a changed host to the general page.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.AssetSettings 
{
    public class ConnectionAssetSettingsView : Notebook, ISettingPage, IOptionChangeAware {
        private readonly Connection connection;
        
        public ConnectionAssetSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.AssetSettings.ConnectionAssetSettingsView")) { }

        private ConnectionAssetSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle) 
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // Each page's tab label comes from UIResources, and the tabs appear in the order the
            // pages are appended.
            AppendPage(new ConnectionAssetSettingsGeneralView(this.connection), new Label(UIResources.gbGeneral));
            AppendPage(new ConnectionAssetSettingsSoftwareView(this.connection), new Label(UIResources.gbSoftware));
            AppendPage(new ConnectionAssetSettingsHardwareView(this.connection), new Label(UIResources.gbHardware));
            AppendPage(new ConnectionAssetSettingsContactView(this.connection), new Label(UIResources.gbContact));
            AppendPage(new ConnectionAssetSettingsPurchaseView(this.connection), new Label(UIResources.gbPurchase));
            AppendPage(new ConnectionAssetSettingsNotesView(this.connection), new Label(UIResources.gbNotes));
        }

        public bool Save() {
            // Save stops at the first page whose Save returns false, leaving values already
            // written by earlier pages in place. Pages shown here return false when the connection
            // is null or SecurityManager.CanViewInformations is false, so in those cases this Save
            // returns false as well.
            foreach (var child in this) {
                if (((Widget)child) is ISettingPage setting)
                    if (!setting.Save())
                        return false;
            }

            return true;
        }

        public void OptionChanged(string optionName, object option) {
            switch (optionName) 
            {
                // Only the "Host" option is handled. A non-string value or any other option name
                // is ignored.
                case "Host":
                    if (option is string host)
                        foreach (var child in this)
                            if (((Widget)child) is ConnectionAssetSettingsGeneralView generalView)
                                generalView.Host = host;
                    break;
            }
        }
    }
}
