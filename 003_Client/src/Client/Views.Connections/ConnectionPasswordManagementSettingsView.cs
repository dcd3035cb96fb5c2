/*
 * Builds the password management page from a Builder layout, fills its controls from the entry's
 * ConnectionSecurity, and writes them back to that same object in Save. The complexity combo
 * always starts with two fixed rows, Inherited and Custom, followed by the data source's
 * templates. Each row keeps a display name in column 0 and an id in column 1, and both the
 * constructor and Save read that id. OnComplexityChanged runs once at the end of construction so
 * that the custom minimums grid matches the stored choice. Save always returns true.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// The password management page of an entry's settings: how the password complexity applies (inherited, off,
    /// warn, required...), which complexity (a template of the data source, or custom minimums) and the check of the
    /// password against known breaches.
    /// </summary>
    public class ConnectionPasswordManagementSettingsView : Box, ISettingPage
    {
        /// <summary>
        /// Marker ids stored in column 1 of storeComplexity; Custom is persisted as is, while
        /// Inherited is turned into an empty string by Save.
        /// </summary>
        private const string CustomComplexityId = "<<Custom>>";
        private const string InheritedComplexityId = "<<Inherited>>";

        /// <summary>
        /// Filled by builder.Autoconnect from the layout objects with matching names; they stay
        /// null until that call.
        /// </summary>
        [Builder.Object] private readonly ComboBox cbComplexityUsage;
        [Builder.Object] private readonly ComboBox cbComplexity;
        [Builder.Object] private readonly ListStore storeComplexity;
        [Builder.Object] private readonly ComboBox cbPwnedUsage;
        [Builder.Object] private readonly Grid gridCustom;
        [Builder.Object] private readonly SpinButton sbMinimumLength;
        [Builder.Object] private readonly SpinButton sbMinimumLowerCase;
        [Builder.Object] private readonly SpinButton sbMinimumUpperCase;
        [Builder.Object] private readonly SpinButton sbMinimumNumeric;
        [Builder.Object] private readonly SpinButton sbMinimumSymbol;

        private readonly Connection connection;

        public ConnectionPasswordManagementSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionPasswordManagementSettingsView"))
        {
        }

        private ConnectionPasswordManagementSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            // Must run before any field is touched, because every widget field below comes from
            // this call.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            ConnectionSecurity security = connection.Security;

            // Save later reads column 1 of these combos' models as the enum value, so the rows
            // added here must carry the enum there.
            EnumHelper.PopulateLocalized(this.cbComplexityUsage, (PasswordComplexityUsage value) => value == security.PasswordComplexityUsageOverride, PasswordComplexityUsage.Inherit);
            EnumHelper.PopulateLocalized(this.cbPwnedUsage, (PasswordPwnedUsage value) => value == security.PasswordPwnedUsage, PasswordPwnedUsage.Inherit);

            // The Inherited row is the default choice, so a stored id that matches no row leaves
            // Inherited selected.
            TreeIter selected = this.storeComplexity.AppendValues("Inherited", InheritedComplexityId);
            TreeIter custom = this.storeComplexity.AppendValues("Custom", CustomComplexityId);
            if (security.PasswordComplexityId == CustomComplexityId)
            {
                selected = custom;
            }

            // With no data source settings the loop sees an empty list and only the two fixed rows
            // exist; if several templates share the stored id, the last one wins.
            foreach (PasswordConfiguration template in DataSourceService.DataSourceSettings?.PasswordConfigurationTemplates ?? new List<PasswordConfiguration>())
            {
                TreeIter iter = this.storeComplexity.AppendValues(template.Name, template.ID);
                if (template.ID == security.PasswordComplexityId)
                {
                    selected = iter;
                }
            }

            this.cbComplexity.SetActiveIter(selected);
            // The minimums are loaded even when a template is selected, so switching to Custom
            // shows the stored values.
            this.sbMinimumLength.Value = security.PasswordComplexityCustomMinimumLength;
            this.sbMinimumLowerCase.Value = security.PasswordComplexityCustomMinimumLowerCase;
            this.sbMinimumUpperCase.Value = security.PasswordComplexityCustomMinimumUpperCase;
            this.sbMinimumNumeric.Value = security.PasswordComplexityCustomMinimumNumeric;
            this.sbMinimumSymbol.Value = security.PasswordComplexityCustomMinimumSymbol;
            this.OnComplexityChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Reads the id from column 1; when no row is active the page behaves as Inherited.
        /// </summary>
        private string SelectedComplexityId => this.cbComplexity.GetActiveIter(out TreeIter iter) ? (string)this.storeComplexity.GetValue(iter, 1) : InheritedComplexityId;

        public bool Save()
        {
            ConnectionSecurity security = this.connection.Security;
            // Without an active row the previous value is kept rather than overwritten.
            if (this.cbComplexityUsage.GetActiveIter(out TreeIter usage))
            {
                security.PasswordComplexityUsageOverride = (PasswordComplexityUsage)this.cbComplexityUsage.Model.GetValue(usage, 1);
            }

            if (this.cbPwnedUsage.GetActiveIter(out TreeIter pwned))
            {
                security.PasswordPwnedUsage = (PasswordPwnedUsage)this.cbPwnedUsage.Model.GetValue(pwned, 1);
            }

            string complexityId = this.SelectedComplexityId;
            // The custom minimums are written even when a template or Inherited is chosen, so they
            // survive a later switch back to Custom.
            security.PasswordComplexityId = complexityId == InheritedComplexityId ? string.Empty : complexityId;
            security.PasswordComplexityCustomMinimumLength = this.sbMinimumLength.ValueAsInt;
            security.PasswordComplexityCustomMinimumLowerCase = this.sbMinimumLowerCase.ValueAsInt;
            security.PasswordComplexityCustomMinimumUpperCase = this.sbMinimumUpperCase.ValueAsInt;
            security.PasswordComplexityCustomMinimumNumeric = this.sbMinimumNumeric.ValueAsInt;
            security.PasswordComplexityCustomMinimumSymbol = this.sbMinimumSymbol.ValueAsInt;
            return true;
        }

        private void OnComplexityChanged(object sender, EventArgs args)
        {
            // The grid can only be edited while the Custom row is selected; sender and args are
            // not used.
            this.gridCustom.Sensitive = this.SelectedComplexityId == CustomComplexityId;
        }
    }
}
