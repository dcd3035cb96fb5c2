/*
 * Edits the Wi-Fi part of a data entry connection in a GTK notebook built from a builder UI
 * definition. The constructor binds the widgets, copies each Wifi value from DataEntry into its
 * entry, fills the security combo box and attaches show-password buttons to the three password
 * entries. Save copies the entries back and returns false only when no security type is selected,
 * after the text fields are already stored. One generator handler serves all three password
 * buttons and tells them apart by sender.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager;


namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryWifiConnectionTypeDescriptor))]
    public class WifiDataEntrySettingsView : Notebook, ISettingPage
    {
        /// <summary>
        /// Model column that holds the WifiSecurity value placed there by
        /// EnumHelper.PopulateLocalized and cast back in Save.
        /// </summary>
        private const int SECURITY_VALUE_COLUMN = 1;
        
        [Builder.Object]
        private readonly Button butPasswordBaseStation;

        [Builder.Object]
        private readonly Button butPasswordNetwork;

        [Builder.Object]
        private readonly Button butPasswordStorage;

        [Builder.Object]
        private readonly ComboBox cbWirelessSecurity;

        [Builder.Object]
        private readonly Entry txtBaseStationName;

        [Builder.Object]
        private readonly Entry txtBaseStationPassword;

        [Builder.Object]
        private readonly Entry txtHost;

        [Builder.Object]
        private readonly Entry txtAirportID;
        
        [Builder.Object]
        private readonly Entry txtNetworkName;

        [Builder.Object]
        private readonly Entry txtWirelessNetworkPassword;

        [Builder.Object]
        private readonly Entry txtAttachedStoragePassword;

        [Builder.Object]
        private readonly Entry txtSupportPhoneNumber;


        /// <summary>
        /// Edited in place; Save writes straight into its DataEntry.
        /// </summary>
        private readonly Connection dataEntryConnection;

        public WifiDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.WifiDataEntrySettingsView"))
        {
        }

        private WifiDataEntrySettingsView(Connection dataEntryConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Binds the Builder.Object fields and the handler below, so it must come before the
            // field reads that follow.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);
            
            this.dataEntryConnection = dataEntryConnection;

            this.txtBaseStationName.Text = dataEntryConnection.DataEntry.WifiBaseStationName;
            this.txtBaseStationPassword.Text = dataEntryConnection.DataEntry.WifiBaseStationPassword;
            this.txtHost.Text = dataEntryConnection.DataEntry.WifiServerIpAddress;
            this.txtAirportID.Text = dataEntryConnection.DataEntry.WifiAirPortId;
            this.txtNetworkName.Text = dataEntryConnection.DataEntry.WifiNetworkName;
            this.txtWirelessNetworkPassword.Text = dataEntryConnection.DataEntry.WifiWirelessNetworkPassword;
            this.txtAttachedStoragePassword.Text = dataEntryConnection.DataEntry.WifiAttachedStoragePassword;
            this.txtSupportPhoneNumber.Text = dataEntryConnection.DataEntry.WifiSupportPhoneNumber;
            // Selects the combo row whose value equals the stored WifiSecurity.
            EnumHelper.PopulateLocalized<WifiSecurity>(this.cbWirelessSecurity, value => value == dataEntryConnection.DataEntry.WifiWirelessSecurity);

            // Each visibility button is bound to its entry through the entry's native handle and
            // shares the connection.
            var passwordVisibilityBaseStation = new PasswordVisibilityButton(builder.GetObject("butVisibilityBaseStationPassword").Handle, this.txtBaseStationPassword.Handle)
            {
                Connection = this.dataEntryConnection
            };
            var passwordVisibilityNetwork = new PasswordVisibilityButton(builder.GetObject("butVisibilityNetworkPassword").Handle, this.txtWirelessNetworkPassword.Handle)
            {
                Connection = this.dataEntryConnection
            };
            var passwordVisibilityStorage = new PasswordVisibilityButton(builder.GetObject("butVisibilityStoragePassword").Handle, this.txtAttachedStoragePassword.Handle)
            {
                Connection = this.dataEntryConnection
            };
        }

        public bool Save()
        {
            this.dataEntryConnection.DataEntry.WifiBaseStationName = this.txtBaseStationName.Text;
            this.dataEntryConnection.DataEntry.WifiBaseStationPassword = this.txtBaseStationPassword.Text;
            this.dataEntryConnection.DataEntry.WifiServerIpAddress = this.txtHost.Text;
            this.dataEntryConnection.DataEntry.WifiAirPortId = this.txtAirportID.Text;
            this.dataEntryConnection.DataEntry.WifiNetworkName = this.txtNetworkName.Text;
            this.dataEntryConnection.DataEntry.WifiWirelessNetworkPassword = this.txtWirelessNetworkPassword.Text;
            this.dataEntryConnection.DataEntry.WifiAttachedStoragePassword = this.txtAttachedStoragePassword.Text;
            this.dataEntryConnection.DataEntry.WifiSupportPhoneNumber = this.txtSupportPhoneNumber.Text;
            
            // The text fields are already written at this point, so a false return still leaves
            // them changed on the connection.
            if (!this.cbWirelessSecurity.GetActiveIter(out var iter))
            {
                return false;
            }
            
            // The value is read from the combo box's own model at SECURITY_VALUE_COLUMN.
            this.dataEntryConnection.DataEntry.WifiWirelessSecurity = (WifiSecurity)this.cbWirelessSecurity.Model.GetValue(iter, SECURITY_VALUE_COLUMN);
            return true;
        }

        #region Events

        /// <summary>
        /// Shared by the three generator buttons; sender is compared by reference with each button
        /// field to pick the target entry, and any other sender changes nothing.
        /// </summary>
        private void OnShowPasswordGenerator(object sender, EventArgs args)
        {
            var generatedPassword = UIManager.ShowPasswordGenerator(true);
            // A null or empty result leaves all three passwords as they were.
            if (string.IsNullOrEmpty(generatedPassword))
            {
                return;
            }
            if ((Button) sender == this.butPasswordBaseStation)
            {
                this.txtBaseStationPassword.Text = generatedPassword;
            }
            else if ((Button) sender == this.butPasswordNetwork)
            {
                this.txtWirelessNetworkPassword.Text = generatedPassword;
            }
            else if ((Button) sender == this.butPasswordStorage)
            {
                this.txtAttachedStoragePassword.Text = generatedPassword;
            }
        }

        #endregion
    }
}
