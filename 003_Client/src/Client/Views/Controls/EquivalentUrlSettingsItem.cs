/*
 * Edits one equivalent-URL rule inside a flow box. A website entry and a compare-type combo are
 * loaded from an EquivalentUrlItem, and the item is written back only when Save is called. The
 * parameterless constructor starts from a new item. Removing the row does not call Save, so a
 * removed row's item keeps whatever was last saved.
 */
using System;

using Client.Helpers;
using Client.Interfaces;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

using Gtk;

using ListStore = Gtk.ListStore;

namespace Client.Views.Controls
{
    public class EquivalentUrlSettingsItem : FlowBoxChild, ISettingPage
    {
        [Builder.Object]
        private readonly Entry txtWebsite;

        [Builder.Object]
        private readonly ComboBox cbCompareType;

        [Builder.Object]
        private readonly ListStore storeCompareType;

        public EquivalentUrlSettingsItem() : this(new EquivalentUrlItem(), BuilderHelper.CreateBuilder("Views.Controls.EquivalentUrlSettingsItem"))
        {
        }

        public EquivalentUrlSettingsItem(EquivalentUrlItem equivalentUrlItem) : this(equivalentUrlItem, BuilderHelper.CreateBuilder("Views.Controls.EquivalentUrlSettingsItem"))
        {
        }

        private EquivalentUrlSettingsItem(EquivalentUrlItem equivalentUrlItem, Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.EquivalentUrlItem = equivalentUrlItem;
            this.txtWebsite.Text = equivalentUrlItem.Url;

            // Fills the combo with localized compare types and preselects the one equal to the
            // item's current CompareType.
            EnumHelper.PopulateLocalized<BrowserExtensionLinkerCompareType>(this.cbCompareType, value => value == equivalentUrlItem.CompareType, null);
        }

        public EquivalentUrlItem EquivalentUrlItem { get; }

        public bool Save()
        {
            // Without an active combo row nothing is written, not even the URL, and false is
            // returned.
            if (!this.cbCompareType.GetActiveIter(out var it))
                return false;

            this.EquivalentUrlItem.Url = this.txtWebsite.Text;
            // Column 1 of the store holds the enum value behind the localized text.
            this.EquivalentUrlItem.CompareType = (BrowserExtensionLinkerCompareType) this.storeCompareType.GetValue(it, 1);

            return true;
        }

        /// <summary>
        /// Removes only this row from its parent; if the parent isn't a FlowBox nothing happens.
        /// </summary>
        private void OnDelete(object sender, EventArgs args)
        {
            if (this.Parent is FlowBox flowBox)
                flowBox.Remove(this);
        }
    }
}
