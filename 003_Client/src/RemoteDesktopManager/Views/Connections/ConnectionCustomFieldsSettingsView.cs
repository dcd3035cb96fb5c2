/*
 * Edits five custom title/value pairs stored in a connection's MetaInformation. LoadSettings runs
 * once from the constructor and fills the widgets, showing a localized default label for any blank
 * title; Save copies every widget back. The first three values sit in single-line entries, each
 * with a check box that marks it hidden; their toggle handlers mask and disable the entry. Fields
 * four and five use multi-line text views and carry no hidden flag. When MetaInformation is null
 * the page shows defaults, but Save writes nothing.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionCustomFieldsSettingsView : Grid, ISettingPage
    {
#pragma warning disable CS0649
        [Builder.Object] private readonly Entry txtCustomTitle1;
        [Builder.Object] private readonly Entry txtCustomValue1;
        [Builder.Object] private readonly CheckButton chkVisible1;
        [Builder.Object] private readonly Entry txtCustomTitle2;
        [Builder.Object] private readonly Entry txtCustomValue2;
        [Builder.Object] private readonly CheckButton chkVisible2;
        [Builder.Object] private readonly Entry txtCustomTitle3;
        [Builder.Object] private readonly Entry txtCustomValue3;
        [Builder.Object] private readonly CheckButton chkVisible3;
        [Builder.Object] private readonly Entry txtCustomTitle4;
        [Builder.Object] private readonly TextView txtCustomValue4;
        [Builder.Object] private readonly Entry txtCustomTitle5;
        [Builder.Object] private readonly TextView txtCustomValue5;
#pragma warning restore CS0649

        private readonly Connection connection;

        public ConnectionCustomFieldsSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionCustomFieldsSettingsView"))
        {
        }

        private ConnectionCustomFieldsSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // Autoconnect and this assignment must both happen before LoadSettings, which reads
            // the widget fields and the connection.
            this.connection = connection;
            LoadSettings();
        }

        public bool Save()
        {
            // With no MetaInformation there is nowhere to store values, so edits on this page are
            // dropped and Save still reports success.
            if (connection.MetaInformation == null)
            {
                return true;
            }

            if (connection.MetaInformation.CustomField1Title == UIResources.lblCustomFieldTitle1)
            {
                connection.MetaInformation.CustomField1Title = string.Empty;
            }

            if (connection.MetaInformation.CustomField2Title == UIResources.lblCustomFieldTitle2)
            {
                connection.MetaInformation.CustomField2Title = string.Empty;
            }

            if (connection.MetaInformation.CustomField3Title == UIResources.lblCustomFieldTitle3)
            {
                connection.MetaInformation.CustomField3Title = string.Empty;
            }

            if (connection.MetaInformation.CustomField4Title == UIResources.lblCustomFieldTitle4)
            {
                connection.MetaInformation.CustomField4Title = string.Empty;
            }

            if (connection.MetaInformation.CustomField5Title == UIResources.lblCustomFieldTitle5)
            {
                connection.MetaInformation.CustomField5Title = string.Empty;
            }

            // Titles are taken from the entries as displayed. A blank title that LoadSettings
            // replaced with its default label is therefore saved as that label unless the user
            // changes it.
            connection.MetaInformation.CustomField1Title = txtCustomTitle1.Text;
            connection.MetaInformation.CustomField1Value = txtCustomValue1.Text;
            // The check box state is stored as the Hidden flag: checked means hidden.
            connection.MetaInformation.CustomField1Hidden = chkVisible1.Active;

            connection.MetaInformation.CustomField2Title = txtCustomTitle2.Text;
            connection.MetaInformation.CustomField2Value = txtCustomValue2.Text;
            connection.MetaInformation.CustomField2Hidden = chkVisible2.Active;

            connection.MetaInformation.CustomField3Title = txtCustomTitle3.Text;
            connection.MetaInformation.CustomField3Value = txtCustomValue3.Text;
            connection.MetaInformation.CustomField3Hidden = chkVisible3.Active;

            connection.MetaInformation.CustomField4Title = txtCustomTitle4.Text;
            // Multi-line fields are read through the TextView's buffer, so line breaks are kept.
            connection.MetaInformation.CustomField4Value = txtCustomValue4.Buffer.Text;

            connection.MetaInformation.CustomField5Title = txtCustomTitle5.Text;
            connection.MetaInformation.CustomField5Value = txtCustomValue5.Buffer.Text;

            return true;
        }

        private void LoadSettings()
        {
            // IsNullOrWhiteSpace covers a null MetaInformation as well as an empty or spaces-only
            // title. For example, a stored title of three spaces shows the default label.
            txtCustomTitle1.Text = string.IsNullOrWhiteSpace(connection.MetaInformation?.CustomField1Title) ? UIResources.lblCustomFieldTitle1 : connection.MetaInformation.CustomField1Title;
            // Values fall back to an empty string, and hidden flags to false, when MetaInformation
            // is null.
            txtCustomValue1.Text = connection.MetaInformation?.CustomField1Value ?? string.Empty;
            chkVisible1.Active = connection.MetaInformation?.CustomField1Hidden ?? false;

            txtCustomTitle2.Text = string.IsNullOrWhiteSpace(connection.MetaInformation?.CustomField2Title) ? UIResources.lblCustomFieldTitle2 : connection.MetaInformation.CustomField2Title;
            txtCustomValue2.Text = connection.MetaInformation?.CustomField2Value ?? string.Empty;
            chkVisible2.Active = connection.MetaInformation?.CustomField2Hidden ?? false;

            txtCustomTitle3.Text = string.IsNullOrWhiteSpace(connection.MetaInformation?.CustomField3Title) ? UIResources.lblCustomFieldTitle3 : connection.MetaInformation.CustomField3Title;
            txtCustomValue3.Text = connection.MetaInformation?.CustomField3Value ?? string.Empty;
            chkVisible3.Active = connection.MetaInformation?.CustomField3Hidden ?? false;

            txtCustomTitle4.Text = string.IsNullOrWhiteSpace(connection.MetaInformation?.CustomField4Title) ? UIResources.lblCustomFieldTitle4 : connection.MetaInformation.CustomField4Title;
            // Set through the buffer, because a TextView has no Text property of its own.
            txtCustomValue4.Buffer.Text = connection.MetaInformation?.CustomField4Value ?? string.Empty;

            txtCustomTitle5.Text = string.IsNullOrWhiteSpace(connection.MetaInformation?.CustomField5Title) ? UIResources.lblCustomFieldTitle5 : connection.MetaInformation.CustomField5Title;
            txtCustomValue5.Buffer.Text = connection.MetaInformation?.CustomField5Value ?? string.Empty;
        }

        private void OnVisibility1Toggle(object sender, EventArgs args)
        {
            // Entry.Visibility false makes GTK draw mask characters instead of the text, and
            // Sensitive false blocks editing. Both follow the inverse of the check box, so
            // checking it masks and locks the value.
            txtCustomValue1.Visibility = txtCustomValue1.Sensitive = !chkVisible1.Active;
        }

        private void OnVisibility2Toggle(object sender, EventArgs args)
        {
            txtCustomValue2.Visibility = txtCustomValue2.Sensitive = !chkVisible2.Active;
        }

        private void OnVisibility3Toggle(object sender, EventArgs args)
        {
            txtCustomValue3.Visibility = txtCustomValue3.Sensitive = !chkVisible3.Active;
        }

    }
}
