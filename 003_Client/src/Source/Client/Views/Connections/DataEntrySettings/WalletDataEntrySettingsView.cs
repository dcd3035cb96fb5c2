/*
 * One view serves driver licence, social security number and membership entries, using a single
 * label and a single text entry. The connection's CommonConnectionType decides which DataEntry
 * field backs the entry, both when loading in the constructor and when writing in Save. The
 * constructor fills the label and text and creates the visibility button only when the
 * connection's type is DataEntry. Save always returns true.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryDriverLicenseConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(DataEntrySocialSecurityNumberConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(DataEntryMembershipConnectionTypeDescriptor))]
    public class WalletDataEntrySettingsView : Grid, ISettingPage
    {
        private readonly Connection connection;

        #region Glade Widgets

        [Builder.Object] private readonly Label lblWalletType;
        [Builder.Object] private readonly Entry txtWallet;

        #endregion

        #region Constructors

        public WalletDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.WalletDataEntrySettingsView"))
        {
        }

        private WalletDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // For any other connection type, the label and entry keep whatever the layout gives
            // them and no visibility button is created.
            if (this.connection.ConnectionType == ConnectionType.DataEntry)
            {
                // A type other than these three leaves the label and entry untouched.
                switch (this.connection.DataEntry.CommonConnectionType())
                {
                    case DataEntryConnectionType.DriverLicense:
                        lblWalletType.Text = UIResources.lblDriverLicense;
                        txtWallet.Text = this.connection.DataEntry.WalletDriverLicense;
                        break;
                    case DataEntryConnectionType.Membership:
                        lblWalletType.Text = UIResources.lblMembershipNumber;
                        txtWallet.Text = this.connection.DataEntry.WalletMembership;
                        break;
                    case DataEntryConnectionType.SocialSecurityNumber:
                        lblWalletType.Text = UIResources.lblSocialSecurityNumber;
                        txtWallet.Text = this.connection.DataEntry.WalletSocialSecurityNumber;
                        break;
                }

                // The button is made visible explicitly and tied to the single wallet entry.
                PasswordVisibilityButton pwdBtn = new PasswordVisibilityButton(builder.GetObject("butVisibility").Handle, txtWallet);
                pwdBtn.Visible = true;
                pwdBtn.Connection = this.connection;
            }
        }

        #endregion

        public bool Save()
        {
            // Save does not check ConnectionType, unlike the constructor. A CommonConnectionType
            // other than the three handled below writes nothing, and Save still returns true.
            switch (connection.DataEntry.CommonConnectionType())
            {
                case DataEntryConnectionType.DriverLicense:
                    connection.DataEntry.WalletDriverLicense = txtWallet.Text;
                    break;
                case DataEntryConnectionType.Membership:
                    connection.DataEntry.WalletMembership = txtWallet.Text;
                    break;
                case DataEntryConnectionType.SocialSecurityNumber:
                    connection.DataEntry.WalletSocialSecurityNumber = txtWallet.Text;
                    break;
            }

            return true;
        }
    }
}
