/*
 * Shows the bank-account fields of a data-entry connection in text entries plus an address text
 * view, and writes them back on Save. The constructor copies each DataEntry bank property into its
 * widget, and Save copies every widget back to the same property, so the two lists must stay
 * paired one to one. Save does no validation and always reports success.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryBankConnectionTypeDescriptor))]
    public class BankDataEntrySettingsView : Notebook, ISettingPage
    {
        [Builder.Object] private readonly Entry txtBankName;
        [Builder.Object] private readonly Entry txtBankBranch;
        [Builder.Object] private readonly Entry txtAccountType;
        [Builder.Object] private readonly Entry txtAccountOwner;
        [Builder.Object] private readonly Entry txtAccountNumber;
        [Builder.Object] private readonly Entry txtRoutingNumber;
        [Builder.Object] private readonly Entry txtPIN;
        [Builder.Object] private readonly Entry txtSWIFT;
        [Builder.Object] private readonly Entry txtPhone;
        [Builder.Object] private readonly Entry txtContact;
        [Builder.Object] private readonly TextView txtAddress;

        private readonly Connection dataEntryConnection;

        public BankDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.BankDataEntrySettingsView"))
        {
        }

        private BankDataEntrySettingsView(Connection dataEntryConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect fills the Builder.Object fields; the property copies below read from
            // them and cannot run before it.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.dataEntryConnection = dataEntryConnection;

            txtBankName.Text = dataEntryConnection.DataEntry.BankName;
            txtBankBranch.Text = dataEntryConnection.DataEntry.BankBranch;
            txtAccountType.Text = dataEntryConnection.DataEntry.BankAccountType;
            txtAccountOwner.Text = dataEntryConnection.DataEntry.BankAccountOwner;
            txtAccountNumber.Text = dataEntryConnection.DataEntry.BankAccountNumber;
            txtRoutingNumber.Text = dataEntryConnection.DataEntry.BankRoutingNumber;
            txtPIN.Text = dataEntryConnection.DataEntry.BankPin;
            txtSWIFT.Text = dataEntryConnection.DataEntry.BankSWIFT;
            txtPhone.Text = dataEntryConnection.DataEntry.BankPhone;
            txtContact.Text = dataEntryConnection.DataEntry.BankContact;
            txtAddress.Buffer.Text = dataEntryConnection.DataEntry.BankAccountAddress;
            
            // Wraps the builder's existing visibility button and binds it to the PIN entry so the
            // PIN can be shown or masked. The connection is handed to it as well, and nothing is
            // added to the layout here.
            var visibilityButton = new PasswordVisibilityButton(builder.GetObject("butVisibility").Handle, txtPIN.Handle)
                                   {
                                       Connection = this.dataEntryConnection
                                   };
        }

        public bool Save()
        {
            // Every field is written, including empty ones, so clearing an entry also clears the
            // stored value.
            dataEntryConnection.DataEntry.BankName = txtBankName.Text;
            dataEntryConnection.DataEntry.BankBranch = txtBankBranch.Text;
            dataEntryConnection.DataEntry.BankAccountType = txtAccountType.Text;
            dataEntryConnection.DataEntry.BankAccountOwner = txtAccountOwner.Text;
            dataEntryConnection.DataEntry.BankAccountNumber = txtAccountNumber.Text;
            dataEntryConnection.DataEntry.BankRoutingNumber = txtRoutingNumber.Text;
            dataEntryConnection.DataEntry.BankPin = txtPIN.Text;
            dataEntryConnection.DataEntry.BankSWIFT = txtSWIFT.Text;
            dataEntryConnection.DataEntry.BankPhone = txtPhone.Text;
            dataEntryConnection.DataEntry.BankContact = txtContact.Text;
            // The address comes from the text view buffer and may span several lines, unlike the
            // single-line entries.
            dataEntryConnection.DataEntry.BankAccountAddress = txtAddress.Buffer.Text;

            return true;
        }
    }
}
