/*
 * Editable FlowBox tile for one web auto-fill HTML item. The constructor copies the item's fields
 * into entries and check boxes, and Save writes them back into the same item object. The two check
 * boxes hide or disable the value entry, and the delete handler removes the tile from its FlowBox.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Controls
{
    public class WebCustomHtmlItem : FlowBoxChild, ISettingPage
    {
        /// <summary>
        /// A new tile gets a fresh item whose name is the localized name label.
        /// </summary>
        public WebCustomHtmlItem() : this(new WebCustomAutoFillHtmlItem { Name = UIResources.lblName }, BuilderHelper.CreateBuilder("Views.Controls.WebCustomHtmlItem"))
        {
        }

        public WebCustomHtmlItem(WebCustomAutoFillHtmlItem customControlItem) : this(customControlItem, BuilderHelper.CreateBuilder("Views.Controls.WebCustomHtmlItem"))
        {
        }

        private WebCustomHtmlItem(WebCustomAutoFillHtmlItem customControlItem, Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.CustomControlItem = customControlItem;

            this.txtName.Text = customControlItem.Name;
            this.txtFormID.Text = customControlItem.FormID;
            this.txtControlID.Text = customControlItem.HtmlControlID;
            this.txtInputType.Text = customControlItem.InputType;
            this.txtValue.Text = customControlItem.Value;

            // If these values differ from the UI definition's defaults, GTK emits toggled. Because
            // Autoconnect has already run, any bound toggle handlers then update the value entry
            // to match the loaded item.
            this.chkAlwaysPromptForValue.Active = customControlItem.Prompt;
            this.chkMaskInformation.Active = customControlItem.Secure;
        }

        /// <summary>
        /// Writes all seven fields back into CustomControlItem and always returns true.
        /// </summary>
        public bool Save()
        {
            CustomControlItem.Name = txtName.Text;
            CustomControlItem.FormID = txtFormID.Text;
            CustomControlItem.HtmlControlID = txtControlID.Text;
            CustomControlItem.InputType = txtInputType.Text;
            CustomControlItem.Prompt = chkAlwaysPromptForValue.Active;

            // With prompting on, no value is kept: the entry is cleared first, so Value is saved
            // as an empty string and the entry also shows it empty.
            if (chkAlwaysPromptForValue.Active)
            {
                txtValue.Text = String.Empty;
            }

            CustomControlItem.Value = txtValue.Text;
            CustomControlItem.Secure = chkMaskInformation.Active;

            return true;
        }

        private void OnMaskToggle(object sender, EventArgs args)
        {
            // A masked value is drawn with invisible characters instead of plain text.
            txtValue.Visibility = !chkMaskInformation.Active;
        }

        private void OnPromptToggle(object sender, EventArgs args)
        {
            txtValue.Sensitive = !chkAlwaysPromptForValue.Active;
        }

        /// <summary>
        /// Removes only this widget, and only when its parent is a FlowBox; otherwise it does
        /// nothing.
        /// </summary>
        private void OnDelete(object sender, EventArgs args)
        {
            if (Parent is FlowBox box)
            {
                box.Remove(this);
            }
        }

        public WebCustomAutoFillHtmlItem CustomControlItem { get; }

        [Builder.Object]
        private readonly Gtk.Entry txtName;

        [Builder.Object]
        private readonly Gtk.Entry txtFormID;

        [Builder.Object]
        private readonly Gtk.Entry txtControlID;

        [Builder.Object]
        private readonly Gtk.Entry txtInputType;

        [Builder.Object]
        private readonly Gtk.Entry txtValue;

        [Builder.Object]
        private readonly Gtk.CheckButton chkMaskInformation;

        [Builder.Object]
        private readonly Gtk.CheckButton chkAlwaysPromptForValue;

        [Builder.Object]
        private readonly Gtk.Button butDelete;
    }
}
