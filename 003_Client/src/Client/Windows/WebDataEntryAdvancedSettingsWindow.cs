/*
 * Edits the advanced auto-fill settings of a web entry: the browser, the HTML IDs of the form and
 * its fields, and an optional list of custom HTML fields. The caller sets the properties after
 * construction and reads them back after an OK response; the text properties are live views of the
 * entry boxes. Custom fields are edited as copies in WebCustomHtmlItem widgets, and
 * CustomControlItems is built from them only in OnOk. A null item array hides the custom section
 * and keeps CustomControlItems null, while an empty array shows the section with no rows.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// Advanced auto-fill settings of a web login entry: the browser it opens in, the HTML ids of the form and of its
    /// user name, domain, password, one-time password and submit controls, and (when the entry keeps them) custom
    /// HTML fields to fill. The dialog answers <see cref="ResponseType.Ok"/> on OK.
    /// </summary>
    public class WebDataEntryAdvancedSettingsWindow : BaseModalDialog
    {
        /// <summary>
        /// Index of the model column that holds the WebBrowserApplication value; both the
        /// WebBrowser getter and setter read it.
        /// </summary>
        private const int ColumnValue = 1;

#pragma warning disable CS0649
        [Builder.Object] private readonly ComboBox cbWebBrowser;
        [Builder.Object] private readonly Entry txtFormID;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtOneTimePassword;
        [Builder.Object] private readonly Entry txtSubmit;
        [Builder.Object] private readonly Box boxCustom;
        [Builder.Object] private readonly FlowBox fbCustom;
#pragma warning restore CS0649

        private readonly bool hasCustomItems;

        /// <param name="customControlItems">The entry's custom HTML fields; null when the entry keeps none (the section is hidden).</param>
        public WebDataEntryAdvancedSettingsWindow(WebCustomAutoFillHtmlItem[] customControlItems)
            : this(customControlItems, BuilderHelper.CreateBuilder("Windows.WebDataEntryAdvancedSettingsWindow"))
        {
        }

        private WebDataEntryAdvancedSettingsWindow(WebCustomAutoFillHtmlItem[] customControlItems, Builder builder)
            : base(builder.GetObject(nameof(WebDataEntryAdvancedSettingsWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            EnumHelper.PopulateLocalized<WebBrowserApplication>(this.cbWebBrowser, value => value == WebBrowserApplication.Internet);

            // Null and empty are kept apart: only null hides the section and stops OnOk from
            // building CustomControlItems.
            this.hasCustomItems = customControlItems != null;
            this.boxCustom.Visible = this.hasCustomItems;
            // NoShowAll keeps a later ShowAll on the dialog from making the hidden section visible
            // again.
            this.boxCustom.NoShowAll = !this.hasCustomItems;
            // Null entries in the array are skipped and get no row.
            foreach (WebCustomAutoFillHtmlItem item in customControlItems ?? new WebCustomAutoFillHtmlItem[0])
            {
                if (item != null)
                {
                    this.fbCustom.Add(new WebCustomHtmlItem(Clone(item)));
                }
            }
        }

        public WebBrowserApplication WebBrowser
        {
            // Falls back to Internet when nothing is selected or the active row does not hold a
            // WebBrowserApplication value.
            get => this.cbWebBrowser.GetActiveIter(out TreeIter iter) && this.cbWebBrowser.Model.GetValue(iter, ColumnValue) is WebBrowserApplication value
                ? value
                : WebBrowserApplication.Internet;
            set
            {
                // With an empty model, or a value no row holds, the current selection is left as
                // it is.
                if (!this.cbWebBrowser.Model.GetIterFirst(out TreeIter iter))
                {
                    return;
                }

                do
                {
                    if (this.cbWebBrowser.Model.GetValue(iter, ColumnValue) is WebBrowserApplication item && item == value)
                    {
                        this.cbWebBrowser.SetActiveIter(iter);
                        return;
                    }
                }
                while (this.cbWebBrowser.Model.IterNext(ref iter));
            }
        }

        public string FormID
        {
            get => this.txtFormID.Text;
            // Null is stored as an empty string, so the getters never return null.
            set => this.txtFormID.Text = value ?? string.Empty;
        }

        public string Username
        {
            get => this.txtUsername.Text;
            set => this.txtUsername.Text = value ?? string.Empty;
        }

        public string Domain
        {
            get => this.txtDomain.Text;
            set => this.txtDomain.Text = value ?? string.Empty;
        }

        public string Password
        {
            get => this.txtPassword.Text;
            set => this.txtPassword.Text = value ?? string.Empty;
        }

        public string OneTimePassword
        {
            get => this.txtOneTimePassword.Text;
            set => this.txtOneTimePassword.Text = value ?? string.Empty;
        }

        public string Submit
        {
            get => this.txtSubmit.Text;
            set => this.txtSubmit.Text = value ?? string.Empty;
        }

        /// <summary>The custom HTML fields as edited (read after OK); null when the entry keeps none.</summary>
        public WebCustomAutoFillHtmlItem[] CustomControlItems { get; private set; }

        // The window edits copies: Cancel leaves the entry's own items untouched.
        private static WebCustomAutoFillHtmlItem Clone(WebCustomAutoFillHtmlItem item)
        {
            // Every listed property is copied into a new item, so edits made in the window change
            // the copies only.
            return new WebCustomAutoFillHtmlItem
            {
                Name = item.Name,
                FormID = item.FormID,
                HtmlControlID = item.HtmlControlID,
                InputType = item.InputType,
                Value = item.Value,
                Prompt = item.Prompt,
                Secure = item.Secure,
            };
        }

        private void OnAddCustomElement(object sender, EventArgs args)
        {
            var item = new WebCustomHtmlItem();
            this.fbCustom.Add(item);
            // The new row is added after the dialog is already shown, so it must be shown itself
            // to appear.
            item.ShowAll();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Built only on OK, so after Cancel, or when the entry keeps no custom fields, the
            // property stays null.
            if (this.hasCustomItems)
            {
                var items = new List<WebCustomAutoFillHtmlItem>();
                foreach (Widget child in this.fbCustom.Children)
                {
                    // Rows are taken in FlowBox order; a row whose Save returns false is left out
                    // of the result.
                    if (child is WebCustomHtmlItem item && item.Save())
                    {
                        items.Add(item.CustomControlItem);
                    }
                }

                this.CustomControlItems = items.ToArray();
            }

            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }
    }
}
