/*
 * Edits the private key of a cold storage cryptocurrency data entry in a notebook loaded from a
 * builder definition. The constructor fills txtWalletCode from the connection and attaches a
 * visibility toggle to it. Save checks the text with CryptocurrencyManager.IsWIFKey and stores it
 * only when it passes.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gdk;
using Gtk;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryCryptoColdStorageConnectionTypeDescriptor))]
    public class CryptoDataEntrySettingsView : Notebook, ISettingPage
    {
        [Builder.Object]
        private readonly Entry txtWalletCode = null;
        private readonly Connection dataEntryConnection;

        public CryptoDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.CryptoDataEntrySettingsView"))
        {
        }

        private CryptoDataEntrySettingsView(Connection dataEntryConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect must run first because it fills txtWalletCode, which is read below.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.dataEntryConnection = dataEntryConnection;
            txtWalletCode.Text = dataEntryConnection.DataEntry.CryptocurrencyStorage.PrivateKey;

            new PasswordVisibilityButton(builder.GetObject("butVisibility").Handle, txtWalletCode.Handle)
            {
                Connection = this.dataEntryConnection
            };
        }
        
        public bool Save()
        {
            // An invalid key shows an error and returns false, leaving the stored key unchanged.
            if (!CryptocurrencyManager.IsWIFKey(txtWalletCode.Text))
            {
                Daldevel.RemoteDesktopManager.Managers.UIManager.ShowErrorMessage(MsgResources.PrivateKeyMustBeInWalletImportFormat);
                return false;
            }

            dataEntryConnection.DataEntry.CryptocurrencyStorage.PrivateKey = txtWalletCode.Text;
            return true;
        }
    }
}
