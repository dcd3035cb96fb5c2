/*
 * Shows an entry's contact fields as a grid of labelled text boxes, read from and written to its
 * meta information by reflection. LoadSettings can be called again to show another contact, and
 * Save writes to whichever contact was loaded last unless the view was built read-only.
 */
using System;
using System.Collections.Generic;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ContactSettings
{
    /// <summary>
    /// The contact information (name, company, e-mail, phones, address) of an entry. Editable for the entry's own
    /// contact; read-only when it shows a linked contact entry (<see cref="LoadSettings"/>).
    /// </summary>
    public class InformationContactView : Grid, ISettingPage
    {
        /// <summary>
        /// Each row holds the property name, the resource key of the label, and the English label,
        /// and each property must be a public string property of ConnectionMetaInformation.
        /// </summary>
        private static readonly string[][] Fields =
        {
            new[] { "FirstName", "lblFirstName", "First name" },
            new[] { "LastName", "lblLastName", "Last name" },
            new[] { "Company", "lblCompany", "Company" },
            new[] { "Email", "lblEmail", "E-mail" },
            new[] { "Phone", "lblPhone", "Phone" },
            new[] { "WorkPhone", "lblWorkPhone", "Work phone" },
            new[] { "Cell", "lblCell", "Cell" },
            new[] { "Fax", "lblFax", "Fax" },
            new[] { "Address", "lblAddress", "Address" },
            new[] { "City", "lblCity", "City" },
            new[] { "State", "lblState", "State" },
            new[] { "ZipCode", "lblZipCode", "Zip code" },
            new[] { "Country", "lblCountry", "Country" },
        };

        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
        private readonly bool isReadOnly;
        private Connection connection;

        public InformationContactView(Connection connection, bool isReadOnly)
        {
            this.isReadOnly = isReadOnly;
            this.RowSpacing = 6;
            this.ColumnSpacing = 6;
            this.BorderWidth = 6;

            for (int row = 0; row < Fields.Length; row++)
            {
                var field = Fields[row];
                var label = new Label(Daldevel.Resources.ResourceLookup.GetString(field[1]) ?? field[2]) { Name = field[1], Xalign = 0 };
                // Read-only boxes neither accept typing nor take focus, so their text shows but
                // cannot be changed.
                var entry = new Entry { Name = "txt" + field[0], Hexpand = true, IsEditable = !isReadOnly, CanFocus = !isReadOnly };
                this.entries.Add(field[0], entry);
                this.Attach(label, 0, row, 1, 1);
                this.Attach(entry, 1, row, 1, 1);
            }

            this.ShowAll();
            this.LoadSettings(connection);
        }

        /// <summary>Shows the contact information of <paramref name="contact"/> (empty fields when null).</summary>
        public void LoadSettings(Connection contact)
        {
            // Remembered so that Save writes to the same contact that is shown.
            this.connection = contact;
            var info = contact?.MetaInformation;
            foreach (var field in Fields)
            {
                // A null contact clears every box, and a null property value shows as empty.
                this.entries[field[0]].Text = info == null ? string.Empty : (string)typeof(ConnectionMetaInformation).GetProperty(field[0]).GetValue(info, null) ?? string.Empty;
            }
        }

        public bool Save()
        {
            // When read-only or with nothing loaded, Save writes nothing but still reports
            // success.
            if (this.isReadOnly || this.connection == null)
            {
                return true;
            }

            var info = this.connection.MetaInformation;
            foreach (var field in Fields)
            {
                typeof(ConnectionMetaInformation).GetProperty(field[0]).SetValue(info, this.entries[field[0]].Text ?? string.Empty, null);
            }

            return true;
        }
    }
}
