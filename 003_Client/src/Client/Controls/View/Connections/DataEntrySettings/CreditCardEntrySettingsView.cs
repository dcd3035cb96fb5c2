/*
 * Edits the credit card fields of a data entry connection in a GTK grid loaded from a builder
 * definition. The constructor binds the widgets and copies the stored values into them through
 * LoadSettings. Only then does it attach the date filter, so loading never trims stored text. Save
 * writes the widget contents back to the connection's DataEntry, or blanks the card fields when
 * the entry has no credit card type. Sensitive entries are handed to a PasswordVisibilityButton,
 * and OnIsHiddenToggle switches masking for the entries in the sgVisibility size group.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gdk;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryCreditCardConnectionTypeDescriptor))]
    public class CreditCardEntrySettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// Suggested card types that LoadSettings appends to cardTypeStore. Save reads the combo's
        /// entry text, so a value typed outside this list is kept as well.
        /// </summary>
        private static readonly string[] CREDIT_CARD_TYPES =
        {
            "American Express", "Diner's Club", "Discover", "JCB", "MasterCard", "Visa"
        };
        
        [Builder.Object]
        private readonly Entry txtCardOwner = null;
        [Builder.Object]
        private readonly ComboBox cbCardType = null;
        [Builder.Object]
        private readonly ListStore cardTypeStore = null;
        [Builder.Object]
        private readonly Button butVisibility = null;
        [Builder.Object]
        private readonly Image imgVisibility = null;
        [Builder.Object]
        private readonly Entry txtCardNumber = null;
        [Builder.Object]
        private readonly CheckButton chkIsHidden = null;
        [Builder.Object]
        private readonly Label lblValidFrom = null;
        [Builder.Object]
        private readonly Entry txtValidFromMonth = null;
        [Builder.Object]
        private readonly Entry txtValidFromYear = null;
        [Builder.Object]
        private readonly Label lblExpiration = null;
        [Builder.Object]
        private readonly Entry txtExpirationMonth = null;
        [Builder.Object]
        private readonly Entry txtExpirationYear = null;
        
        // security
        [Builder.Object]
        private readonly Entry txtCVC = null;
        [Builder.Object]
        private readonly Entry txtPIN = null;
        [Builder.Object]
        private readonly Entry txtPassword = null;
        [Builder.Object]
        private readonly Entry txtVerifiedBy = null;
        [Builder.Object]
        private readonly Entry txtSecureCode = null;

        // contact
        [Builder.Object]
        private readonly Entry txtBank = null;
        [Builder.Object]
        private readonly Entry txtCustomerServicePhone = null;
        [Builder.Object]
        private readonly Entry txtInternationalServicePhone = null;
        
        [Builder.Object]
        private readonly SizeGroup sgVisibility = null;
        /// <summary>
        /// Connection whose DataEntry LoadSettings reads from and Save writes to.
        /// </summary>
        private readonly Connection connection;

        public CreditCardEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.CreditCardEntrySettingsView"))
        {
        }
        
        private CreditCardEntrySettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect fills the Builder.Object fields, so it must run before any of them is
            // touched below.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            // Masks and reveals the sensitive entries, including both date pairs. The owner, bank
            // and phone entries are not passed and stay readable.
            new PasswordVisibilityButton(builder.GetObject("butVisibility").Handle, txtCardNumber, txtValidFromMonth, txtValidFromYear,
                txtExpirationMonth, txtExpirationYear, txtCVC, txtPIN, txtPassword, txtVerifiedBy, txtSecureCode)
            {
                Connection = this.connection
            };
            
            // Appends the localized date format hint, in parentheses, after both date label
            // captions.
            lblValidFrom.Text += $" ({UIResources.lblCreditCardDateFormat})";
            lblExpiration.Text += $" ({UIResources.lblCreditCardDateFormat})";
            LoadSettings();

            // Subscribed after LoadSettings because setting Text raises Changed. Hooking these
            // earlier would run the trailing-character filter over the stored values.
            txtValidFromMonth.Changed += OnDateChanged;
            txtValidFromYear.Changed += OnDateChanged;
            txtExpirationMonth.Changed += OnDateChanged;
            txtExpirationYear.Changed += OnDateChanged;
        }
        
        /// <summary>
        /// Always returns true, and no field is validated. The type check uses the connection's
        /// list of type infos rather than any widget state.
        /// </summary>
        public bool Save()
        {
            // When the entry has no CreditCard type info, the card fields listed here are reset
            // and the widgets are ignored.
            if (connection.DataEntry.ConnectionTypeInfos.FirstOrDefault(typeInfo => typeInfo.DataEntryConnectionType == Daldevel.RemoteDesktopManager.DataEntryConnectionType.CreditCard) == null)
            {
                connection.DataEntry.CreditCardOwner = string.Empty;
                connection.DataEntry.CreditCardNumber = string.Empty;
                connection.DataEntry.CreditCardSecurity = string.Empty;
                connection.DataEntry.CreditCardExpirationMonth = string.Empty;
                connection.DataEntry.CreditCardExpirationYear = string.Empty;
                connection.DataEntry.CreditCardType = string.Empty;
                connection.DataEntry.CreditCardPin = string.Empty;
                connection.DataEntry.CreditCardHideSensitive = false;
                return true;
            }
            
            connection.DataEntry.CreditCardOwner = txtCardOwner.Text;
            // Read from the combo's entry buffer rather than the active row, so free text and list
            // picks are both stored as strings.
            connection.DataEntry.CreditCardType = cbCardType.Entry.Buffer.Text;
            connection.DataEntry.CreditCardNumber = txtCardNumber.Text;
            connection.DataEntry.CreditCardHideSensitive = chkIsHidden.Active;
            connection.DataEntry.CreditCardValidFromMonth = txtValidFromMonth.Text;
            connection.DataEntry.CreditCardValidFromYear = txtValidFromYear.Text;
            connection.DataEntry.CreditCardExpirationMonth = txtExpirationMonth.Text;
            connection.DataEntry.CreditCardExpirationYear = txtExpirationYear.Text;
            connection.DataEntry.CreditCardSecurity = txtCVC.Text;
            connection.DataEntry.CreditCardPin = txtPIN.Text;
            connection.DataEntry.CreditCardPassword = txtPassword.Text;
            connection.DataEntry.CreditCardVerifiedBy = txtVerifiedBy.Text;
            connection.DataEntry.CreditCardSecureCode = txtSecureCode.Text;
            connection.DataEntry.CreditCardIssuingBank = txtBank.Text;
            connection.DataEntry.CreditCardCustomerServicePhone = txtCustomerServicePhone.Text;
            connection.DataEntry.CreditCardInternationalServicePhone = txtInternationalServicePhone.Text;
            return true;
        }
        
        private void LoadSettings()
        {
            // Fills the combo's suggestions each time this runs; it is only called once, from the
            // constructor.
            CREDIT_CARD_TYPES.ForEach(value =>
            {
                cardTypeStore.AppendValues(value);
            });
            
            txtCardOwner.Text = connection.DataEntry.CreditCardOwner;
            // Text is set directly, so a stored type that is not in CREDIT_CARD_TYPES still shows.
            cbCardType.Entry.Buffer.Text = connection.DataEntry.CreditCardType;
            txtCardNumber.Text = connection.DataEntry.CreditCardNumber;
            chkIsHidden.Active = connection.DataEntry.CreditCardHideSensitive;
            txtValidFromMonth.Text = connection.DataEntry.CreditCardValidFromMonth;
            txtValidFromYear.Text = connection.DataEntry.CreditCardValidFromYear;
            txtExpirationMonth.Text = connection.DataEntry.CreditCardExpirationMonth;
            txtExpirationYear.Text = connection.DataEntry.CreditCardExpirationYear;
            txtCVC.Text = connection.DataEntry.CreditCardSecurity;
            txtPIN.Text = connection.DataEntry.CreditCardPin;
            txtPassword.Text = connection.DataEntry.CreditCardPassword;
            txtVerifiedBy.Text = connection.DataEntry.CreditCardVerifiedBy;
            txtSecureCode.Text = connection.DataEntry.CreditCardSecureCode;
            txtBank.Text = connection.DataEntry.CreditCardIssuingBank;
            txtCustomerServicePhone.Text = connection.DataEntry.CreditCardCustomerServicePhone;
            txtInternationalServicePhone.Text = connection.DataEntry.CreditCardInternationalServicePhone;
        }
        
        /// <summary>
        /// Masks each Entry in sgVisibility when chkIsHidden is checked and unmasks them when it is
        /// unchecked. Members of the group that are not Entry widgets are skipped. The reveal
        /// button is shown only while masking is on.
        /// </summary>
        private void OnIsHiddenToggle(object sender, EventArgs args)
        {
            sgVisibility.Widgets.ForEach(widget =>
            {
                if (widget is Entry entry)
                {
                    entry.Visibility = !chkIsHidden.Active;
                }
            });
            
            imgVisibility.Pixbuf = Daldevel.RemoteDesktopManager.Managers.ImageResources.RibbonViewSmall;
            butVisibility.Visible = chkIsHidden.Active;
        }

        /// <summary>
        /// Keeps the date entries numeric at the end by testing only the final character with
        /// int.TryParse. Typing '1' then 'a' gives '1a'; the 'a' fails to parse and is removed. The
        /// resulting Text change raises Changed again, which finds '1' and stops. A sender that is
        /// not an Entry, or empty text, returns at once.
        /// </summary>
        private void OnDateChanged(object sender, EventArgs args)
        {
            // remove last char if not a number
            
            if (!(sender is Entry entry) || entry.Text.Length <= 0 || int.TryParse(entry.Text.Substring(entry.Text.Length - 1), out int result))
            {
                return;
            }

            entry.Text = entry.Text.Remove(entry.Text.Length - 1);
        }
    }
}
