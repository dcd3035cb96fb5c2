/*
 * Edits the passport details of a data-entry connection in a GTK grid built from a Glade layout.
 * The public constructor creates the builder. The private constructor wires the widgets, copies
 * the stored passport values into them, fills the country store and the gender combo, and selects
 * the entries that match the stored values. Save copies the widget values back onto the same
 * DataEntry object and returns false when no country or gender is selected.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryPassportConnectionTypeDescriptor))]
    public class PassportDataEntrySettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// Column of storeCountries that holds the CountryInfo object; column 0 holds the display
        /// name, as the AppendValues call in the constructor shows.
        /// </summary>
        private const int COUNTRY_VALUE_COLUMN = 1;
        /// <summary>
        /// Column of the gender combo's model from which Save reads the Gender value.
        /// </summary>
        private const int GENDER_VALUE_COLUMN = 1;

        private readonly Connection dataEntryConnection;

        #region Glade Widgets

        [Builder.Object]
        private readonly Calendar calExpiration;

        [Builder.Object]
        private readonly ComboBox cbCountry;

        [Builder.Object]
        private readonly ComboBox cbGender;

        [Builder.Object]
        private readonly Entry txtLastName;

        [Builder.Object]
        private readonly Entry txtFirstName;

        [Builder.Object]
        private readonly Entry txtMiddleName;

        [Builder.Object]
        private readonly Entry txtPassportNumber;

        [Builder.Object]
        private readonly ListStore storeCountries;

        #endregion

        #region Constructors

        public PassportDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.PassportDataEntrySettingsView"))
        {
        }

        /// <summary>
        /// The base call wraps the layout's "MainWidget". Autoconnect must run before any widget
        /// field is used, because it fills the [Builder.Object] fields.
        /// </summary>
        private PassportDataEntrySettingsView(Connection dataEntryConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.dataEntryConnection = dataEntryConnection;

            txtFirstName.Text = dataEntryConnection.DataEntry.PassportFirstName;
            txtMiddleName.Text = dataEntryConnection.DataEntry.PassportMiddleName;
            txtLastName.Text = dataEntryConnection.DataEntry.PassportLastName;
            txtPassportNumber.Text = dataEntryConnection.DataEntry.PassportNumber;
            // A stored DateTime.MinValue counts as no expiration, so the calendar shows today;
            // Save then writes that shown date back.
            calExpiration.Date = dataEntryConnection.DataEntry.PassportExpiration == DateTime.MinValue
                ? DateTime.Today
                : dataEntryConnection.DataEntry.PassportExpiration;

            EnumHelper.PopulateLocalized<Gender>(cbGender, value => value == dataEntryConnection.DataEntry.PassportGender);

            // If no country code matches, no row is active and Save returns false until the user
            // picks one; if several match, the last one appended stays selected.
            foreach (CountryInfo country in CountryManager.Countries)
            {
                TreeIter iter = storeCountries.AppendValues(country.CountryName, country);
                if (this.dataEntryConnection.DataEntry.PassportCountryCode == country.CountryCode)
                {
                    cbCountry.SetActiveIter(iter);
                }
            }

            PasswordVisibilityButton pwdBtn = new PasswordVisibilityButton(builder.GetObject("butVisibility").Handle, txtPassportNumber.Handle);
            pwdBtn.Connection = this.dataEntryConnection;
        }

        #endregion

        public bool Save()
        {
            dataEntryConnection.DataEntry.PassportFirstName = txtFirstName.Text;
            dataEntryConnection.DataEntry.PassportMiddleName = txtMiddleName.Text;
            dataEntryConnection.DataEntry.PassportLastName = txtLastName.Text;
            dataEntryConnection.DataEntry.PassportNumber = txtPassportNumber.Text;
            dataEntryConnection.DataEntry.PassportExpiration = calExpiration.Date;

            // The name, number and expiration are already written when this check runs, so a false
            // return still leaves them changed; likewise a missing gender leaves the new country
            // code in place.
            if (!cbCountry.GetActiveIter(out TreeIter treeIter))
            {
                return false;
            }

            dataEntryConnection.DataEntry.PassportCountryCode = ((CountryInfo)storeCountries.GetValue(treeIter, COUNTRY_VALUE_COLUMN)).CountryCode;

            if (!cbGender.GetActiveIter(out treeIter))
            {
                return false;
            }

            dataEntryConnection.DataEntry.PassportGender = (Gender)cbGender.Model.GetValue(treeIter, GENDER_VALUE_COLUMN);

            return true;
        }
    }
}
