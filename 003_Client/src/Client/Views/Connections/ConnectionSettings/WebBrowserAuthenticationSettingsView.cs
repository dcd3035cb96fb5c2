/*
 * Builds the web authentication settings page entirely in code: a checkbox for URL-encoding basic
 * authentication credentials, and a grid with the compare type combo and the regular expression
 * entry. The authentication mode is kept in a field that the entry's main page updates through
 * OnAuthenticationModeChanged, and it reaches the connection only in Save. Save first compiles the
 * expression when the compare type uses one and refuses to save on an invalid pattern; only then
 * does it write the mode, the encoding flag, the compare type and the expression.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    /// <summary>
    /// The "Settings" page of a web entry's authentication: keeps the authentication mode chosen on the entry's
    /// main page, whether basic authentication URL-encodes the credentials, and how the browser extension matches
    /// pages to the entry (compare type, regular expression).
    /// </summary>
    public class WebBrowserAuthenticationSettingsView : Box, ISettingPage
    {
        /// <summary>
        /// Index of the store column holding the enum value; column 0 holds the text the combo
        /// shows.
        /// </summary>
        private const int COMPARE_TYPE_COLUMN_VALUE = 1;

        private readonly ComboBox cbCompareType;
        private readonly CheckButton chkUrlEncodeBasicAuthentication;
        private readonly Connection connection;
        private readonly Entry txtRegularExpression;
        /// <summary>
        /// Working copy of the mode, written to the connection only when Save succeeds.
        /// </summary>
        private WebBrowserAuthenticationMode mode;

        public WebBrowserAuthenticationSettingsView(Connection connection)
            : base(Orientation.Vertical, 6)
        {
            this.connection = connection;
            this.mode = connection.Web.AuthenticationMode;
            this.BorderWidth = 6;

            // The label comes from the resources, with the English text used when the lookup
            // returns null.
            this.chkUrlEncodeBasicAuthentication = new CheckButton(ResourceText("chkUrlEncodeBasicAuthentication", "URL encode the credentials of the basic authentication"))
            {
                Name = "chkUrlEncodeBasicAuthentication",
                Active = connection.Web.UrlEncodeBasicAuthentication,
            };
            this.PackStart(this.chkUrlEncodeBasicAuthentication, false, false, 0);

            var grid = new Grid { RowSpacing = 6, ColumnSpacing = 6 };
            grid.Attach(new Label(ResourceText("lblCompareType", "Compare type")) { Name = "lblCompareType", Xalign = 0 }, 0, 0, 1, 1);
            var store = new ListStore(typeof(string), typeof(object));
            this.cbCompareType = new ComboBox(store) { Name = "cbCompareType", Hexpand = true };
            var cell = new CellRendererText();
            this.cbCompareType.PackStart(cell, true);
            this.cbCompareType.AddAttribute(cell, "text", 0);
            grid.Attach(this.cbCompareType, 1, 0, 1, 1);
            grid.Attach(new Label(ResourceText("lblRegularExpression", "Regular expression")) { Name = "lblRegularExpression", Xalign = 0 }, 0, 1, 1, 1);
            this.txtRegularExpression = new Entry { Name = "txtRegularExpression", Hexpand = true, Text = connection.Web.RegularExpression ?? string.Empty };
            grid.Attach(this.txtRegularExpression, 1, 1, 1, 1);
            this.PackStart(grid, false, false, 0);

            // Fills the store and selects the row matching the compare type stored on the entry.
            EnumHelper.PopulateLocalized<BrowserExtensionLinkerCompareType>(this.cbCompareType, value => value == connection.Web.BrowserExtensionLinkerCompareType);
            // Keeps the entry's sensitivity in step with the chosen compare type.
            this.cbCompareType.Changed += this.OnCompareTypeChanged;

            // ShowAll would make the checkbox visible regardless of mode, so the mode is applied
            // afterwards to hide it again when the mode is not basic authentication.
            this.ShowAll();
            this.OnAuthenticationModeChanged(this.mode);
            // Sets the initial sensitivity of the expression entry.
            this.OnCompareTypeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Falls back to the value stored on the entry when the combo has no active row.
        /// </summary>
        private BrowserExtensionLinkerCompareType CompareType
        {
            get
            {
                if (!this.cbCompareType.GetActiveIter(out TreeIter iter))
                {
                    return this.connection.Web.BrowserExtensionLinkerCompareType;
                }

                return (BrowserExtensionLinkerCompareType)this.cbCompareType.Model.GetValue(iter, COMPARE_TYPE_COLUMN_VALUE);
            }
        }

        /// <summary>The mode picked on the entry's main page: basic authentication shows its own option.</summary>
        public void OnAuthenticationModeChanged(WebBrowserAuthenticationMode authenticationMode)
        {
            this.mode = authenticationMode;
            // Only the visibility changes; the checkbox keeps its state while hidden.
            this.chkUrlEncodeBasicAuthentication.Visible = authenticationMode == WebBrowserAuthenticationMode.BasicAuthentication;
        }

        public bool Save()
        {
            var compareType = this.CompareType;
            // Only these two compare types use the expression.
            bool usesExpression = compareType == BrowserExtensionLinkerCompareType.RegularExpression || compareType == BrowserExtensionLinkerCompareType.FullUrlRegularExpression;
            if (usesExpression)
            {
                try
                {
                    // Matching against an empty string only forces the pattern to be parsed; an
                    // invalid one such as "a(" throws ArgumentException. Returning false before
                    // any assignment leaves the connection unchanged.
                    System.Text.RegularExpressions.Regex.Match(string.Empty, this.txtRegularExpression.Text ?? string.Empty);
                }
                catch (ArgumentException e)
                {
                    UIManager.ShowErrorMessage(e.Message);
                    return false;
                }
            }

            this.connection.Web.AuthenticationMode = this.mode;
            // Forced to false for any other mode, even when the hidden checkbox is still checked.
            this.connection.Web.UrlEncodeBasicAuthentication = this.mode == WebBrowserAuthenticationMode.BasicAuthentication && this.chkUrlEncodeBasicAuthentication.Active;
            this.connection.Web.BrowserExtensionLinkerCompareType = compareType;
            // The expression is cleared when the compare type does not use it, so text left in the
            // disabled entry is discarded.
            this.connection.Web.RegularExpression = usesExpression ? this.txtRegularExpression.Text : string.Empty;
            return true;
        }

        private static string ResourceText(string key, string fallback)
        {
            return Daldevel.Resources.ResourceLookup.GetString(key) ?? fallback;
        }

        private void OnCompareTypeChanged(object sender, EventArgs args)
        {
            var compareType = this.CompareType;
            // Disabling the entry keeps its text; Save decides whether that text is stored.
            this.txtRegularExpression.Sensitive = compareType == BrowserExtensionLinkerCompareType.RegularExpression || compareType == BrowserExtensionLinkerCompareType.FullUrlRegularExpression;
        }
    }
}
