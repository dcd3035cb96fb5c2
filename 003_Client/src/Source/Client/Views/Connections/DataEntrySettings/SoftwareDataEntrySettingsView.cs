/*
 * Edits the software licence details of a data-entry connection. The constructor loads the stored
 * values through LoadSettings. Each optional date is a check button paired with a calendar: the
 * button is checked when a date is stored, and the calendar defaults to today when none is. Save
 * writes the values back only when the entry lists a Software connection type, storing null for
 * unchecked dates. Further handlers copy the licence text to the clipboard and enable a calendar
 * only while its check button is active.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntrySoftwareConnectionTypeDescriptor))]
    public class SoftwareDataEntrySettingsView : Grid, ISettingPage
    {
        private readonly Connection connection;

        #region Glade Widgets

        [Builder.Object] private readonly Entry txtSoftware;
        [Builder.Object] private readonly Entry txtVersion;
        [Builder.Object] private readonly Entry txtLicensedTo;
        [Builder.Object] private readonly Entry txtEmail;
        [Builder.Object] private readonly CheckButton chkPurchaseDate;
        [Builder.Object] private readonly Calendar calendarPurchaseDate;
        [Builder.Object] private readonly CheckButton chkRenewalDate;
        [Builder.Object] private readonly Calendar calendarRenewalDate;
        [Builder.Object] private readonly TextView txtVwLicenses;
        [Builder.Object] private readonly ComboBox cbHidden;
        [Builder.Object] private readonly ListStore storeHidden;

        #endregion

        #region Constructors

        public SoftwareDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.SoftwareDataEntrySettingsView"))
        {
        }

        private SoftwareDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            LoadSettings();
        }

        #endregion

        public bool Save()
        {
            // When no item in ConnectionTypeInfos is of type Software, nothing is written and Save
            // still reports success.
            if (connection.DataEntry.ConnectionTypeInfos.FirstOrDefault(typeInfo => typeInfo.DataEntryConnectionType == DataEntryConnectionType.Software) == null)
            {
                return true;
            }

            connection.DataEntry.Software = txtSoftware.Text;
            connection.DataEntry.SoftwareVersion = txtVersion.Text;

            connection.DataEntry.SoftwareUserName = txtLicensedTo.Text;
            connection.DataEntry.SoftwareEmail = txtEmail.Text;

            connection.DataEntry.SoftwareSerials = txtVwLicenses.Buffer.Text;

            // An unchecked box stores null whatever the calendar shows. For example, with the box
            // off and the calendar on today, SoftwarePurchase becomes null.
            connection.DataEntry.SoftwarePurchase = chkPurchaseDate.Active ? (DateTime?)calendarPurchaseDate.Date : null;

            connection.DataEntry.SoftwareExpiration = chkRenewalDate.Active ? (DateTime?)calendarRenewalDate.Date : null;

            // Column 1 of storeHidden holds the DefaultBoolean value; with no active row,
            // SoftwareHidden keeps its previous value.
            if (cbHidden.GetActiveIter(out TreeIter iter))
            {
                connection.DataEntry.SoftwareHidden = (DefaultBoolean)storeHidden.GetValue(iter, 1);
            }

            return true;
        }

        private void LoadSettings()
        {
            txtSoftware.Text = connection.DataEntry.Software;
            txtVersion.Text = connection.DataEntry.SoftwareVersion;

            txtLicensedTo.Text = connection.DataEntry.SoftwareUserName;
            txtEmail.Text = connection.DataEntry.SoftwareEmail;

            txtVwLicenses.Buffer.Text = connection.DataEntry.SoftwareSerials;

            // A null date leaves the box unchecked and shows today in the calendar, so checking
            // the box later starts from today.
            chkPurchaseDate.Active = connection.DataEntry.SoftwarePurchase != null;
            calendarPurchaseDate.Date = connection.DataEntry.SoftwarePurchase ?? DateTime.Today;

            chkRenewalDate.Active = connection.DataEntry.SoftwareExpiration != null;
            calendarRenewalDate.Date = connection.DataEntry.SoftwareExpiration ?? DateTime.Today;

            EnumHelper.PopulateLocalized<DefaultBoolean>(cbHidden, value => value == connection.DataEntry.SoftwareHidden);
        }

        /// <summary>
        /// Copies the whole licences text, including any lines that are not selected.
        /// </summary>
        private void OnCopy(object sender, EventArgs args)
        {
            ClipboardManager.SetText(txtVwLicenses.Buffer.Text);
        }

        /// <summary>
        /// The calendar can be edited only while its box is checked; Save ignores its date
        /// otherwise.
        /// </summary>
        private void OnPurchaseDateToggle(object sender, EventArgs args)
        {
            calendarPurchaseDate.Sensitive = chkPurchaseDate.Active;
        }

        private void OnRenewalDateToggle(object sender, EventArgs args)
        {
            calendarRenewalDate.Sensitive = chkRenewalDate.Active;
        }
    }
}
