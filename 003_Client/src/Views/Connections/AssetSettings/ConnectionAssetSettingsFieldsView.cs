/*
 * Builds grid pages of labelled text boxes that edit string properties of an entry's meta
 * information by reflection. The base constructor lays out one row per field, loads the values and
 * shows the grid, and subclasses supply the field table. A subclass may reserve rows at the top,
 * as the general page does for its read-only host line. Save copies every box back into the same
 * properties.
 */
using System.Collections.Generic;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.AssetSettings
{
    /// <summary>
    /// An asset page made of labelled text fields, each one a text property of the entry's
    /// <see cref="ConnectionMetaInformation"/> (name, resource key of the label, English label).
    /// </summary>
    public abstract class ConnectionAssetSettingsFieldsView : Grid, ISettingPage
    {
        /// <summary>
        /// Keyed by property name, so a table that lists a property twice throws on Add.
        /// </summary>
        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        protected ConnectionAssetSettingsFieldsView(Connection connection, string[][] fields)
        {
            this.Connection = connection;
            this.RowSpacing = 6;
            this.ColumnSpacing = 6;
            this.BorderWidth = 6;

            for (int row = 0; row < fields.Length; row++)
            {
                var field = fields[row];
                // The label is named by its resource key, which lets WidgetTranslator translate it
                // again, and the English text is used when the lookup returns null.
                var label = new Label(Daldevel.Resources.ResourceLookup.GetString(field[1]) ?? field[2]) { Name = field[1], Xalign = 0 };
                var entry = new Entry { Name = "txt" + field[0], Hexpand = true };
                this.entries.Add(field[0], entry);
                // FirstFieldRow is virtual and read here during base construction, so an override
                // must not depend on fields set in the subclass constructor.
                this.Attach(label, 0, this.FirstFieldRow + row, 1, 1);
                this.Attach(entry, 1, this.FirstFieldRow + row, 1, 1);
            }

            // Runs before any subclass constructor body, so rows added by a subclass are not yet
            // attached.
            this.LoadSettings();
            this.ShowAll();
        }

        protected Connection Connection { get; }

        /// <summary>Rows above the fields that a page keeps for itself.</summary>
        protected virtual int FirstFieldRow => 0;

        public bool Save()
        {
            // Without an entry, or without permission to view information, nothing is written and
            // the save reports failure.
            if (this.Connection == null || !SecurityManager.CanViewInformations)
            {
                return false;
            }

            var info = this.Connection.MetaInformation;
            foreach (var pair in this.entries)
            {
                // Every first element of a field table must name a public settable string property
                // of ConnectionMetaInformation, which is looked up by that name on each save.
                typeof(ConnectionMetaInformation).GetProperty(pair.Key).SetValue(info, pair.Value.Text ?? string.Empty, null);
            }

            return true;
        }

        private void LoadSettings()
        {
            if (this.Connection == null || !SecurityManager.CanViewInformations)
            {
                // The page stays visible but disabled, with empty boxes.
                this.Sensitive = false;
                return;
            }

            var info = this.Connection.MetaInformation;
            foreach (var pair in this.entries)
            {
                pair.Value.Text = (string)typeof(ConnectionMetaInformation).GetProperty(pair.Key).GetValue(info, null) ?? string.Empty;
            }
        }
    }

    /// <summary>The asset's identity: host (followed from the general page), machine, network and support data.</summary>
    public class ConnectionAssetSettingsGeneralView : ConnectionAssetSettingsFieldsView
    {
        /// <summary>
        /// Each row holds the property name, the resource key of the label, and the English label.
        /// </summary>
        private static readonly string[][] Fields =
        {
            new[] { "MachineName", "lblMachineName", "Machine name" },
            new[] { "IP", "lblIP", "IP address" },
            new[] { "MAC", "lblMAC", "MAC address" },
            new[] { "Domain", "lblDomain", "Domain" },
            new[] { "Site", "lblSite", "Site" },
            new[] { "SerialNumber", "lblSerialNumber", "Serial number" },
            new[] { "ServiceTag", "lblServiceTag", "Service tag" },
            new[] { "CustomerNumber", "lblCustomerNumber", "Customer number" },
            new[] { "SupportServiceLevel", "lblSupportServiceLevel", "Support service level" },
            new[] { "ServerHomePageUrl", "lblServerHomePageUrl", "Home page" },
            new[] { "ServerRemoteManagementUrl", "lblServerRemoteManagementUrl", "Remote management" },
        };

        private readonly Label lblHostValue;

        public ConnectionAssetSettingsGeneralView(Connection connection)
            : base(connection, Fields)
        {
            // Row 0 is the host line, which the FirstFieldRow override keeps free.
            this.Attach(new Label(Daldevel.Resources.ResourceLookup.GetString("lblHost") ?? "Host") { Name = "lblHost", Xalign = 0 }, 0, 0, 1, 1);
            this.lblHostValue = new Label { Name = "lblHostValue", Xalign = 0, Selectable = true };
            this.Attach(this.lblHostValue, 1, 0, 1, 1);
            this.Host = connection?.Host ?? string.Empty;
            // Shown again because the base constructor's ShowAll ran before these widgets existed.
            this.ShowAll();
        }

        /// <summary>The host of the entry, as typed on its general page.</summary>
        public string Host
        {
            get => this.lblHostValue.Text;
            set => this.lblHostValue.Text = value ?? string.Empty;
        }

        protected override int FirstFieldRow => 1;
    }

    /// <summary>The asset's software: operating system and notes.</summary>
    public class ConnectionAssetSettingsSoftwareView : ConnectionAssetSettingsFieldsView
    {
        private static readonly string[][] Fields =
        {
            new[] { "OperatingSystem", "lblOperatingSystem", "Operating system" },
            new[] { "OperatingSystemVersion", "lblOperatingSystemVersion", "Version" },
            new[] { "Architecture", "lblArchitecture", "Architecture" },
            new[] { "VirtualMachineName", "lblVirtualMachineName", "Virtual machine name" },
            new[] { "VirtualMachineType", "lblVirtualMachineType", "Virtual machine type" },
            new[] { "SoftwareNotes", "lblSoftwareNotes", "Installed software" },
        };

        public ConnectionAssetSettingsSoftwareView(Connection connection)
            : base(connection, Fields)
        {
        }
    }

    /// <summary>The asset's hardware: maker, model, processor, memory and storage.</summary>
    public class ConnectionAssetSettingsHardwareView : ConnectionAssetSettingsFieldsView
    {
        private static readonly string[][] Fields =
        {
            new[] { "Manufacturer", "lblManufacturer", "Manufacturer" },
            new[] { "Model", "lblModel", "Model" },
            new[] { "Processor", "lblProcessor", "Processor" },
            new[] { "Memory", "lblMemory", "Memory" },
            new[] { "Storage", "lblStorage", "Storage" },
        };

        public ConnectionAssetSettingsHardwareView(Connection connection)
            : base(connection, Fields)
        {
        }
    }
}
