/*
 * Edits a connection's purchase, warranty and vendor details. The two dates live in
 * purchaseDateTime and warrantyDateTime. One calendar popover edits whichever date's button it is
 * anchored to, and each date's check button decides whether Save stores that date or null. The
 * vendor mode selects either the free-text vendor entry or a contact picked from a list.
 * SetControlStates keeps visibility, sensitivity and the age and remaining-warranty labels in step
 * with these fields after loading and after each change.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.AssetSettings 
{
    public class ConnectionAssetSettingsPurchaseView : Grid, Interfaces.ISettingPage 
    {
        #pragma warning disable 649

        /// <summary>
        /// The popover and calendar are shared by both dates. RelativeTo records which date is
        /// being edited.
        /// </summary>
        [Builder.Object] private readonly Popover popOverDateSelection;
        [Builder.Object] private readonly Calendar calDateSelection;

        [Builder.Object] private readonly Label lblHardwareAge;
        [Builder.Object] private readonly Label lblAge;
        [Builder.Object] private readonly Entry txtVendor;
        [Builder.Object] private readonly Entry txtSerialNumber;
        [Builder.Object] private readonly ComboBox cbVendorMode;
        [Builder.Object] private readonly ComboBox cbVendorList;
        [Builder.Object] private readonly Gtk.CheckButton chkPurchaseDate;
        [Builder.Object] private readonly Button butBrowseVendorList;
        [Builder.Object] private readonly Button butPurchaseDate;

        [Builder.Object] private readonly Label lblRemainingWarranty;
        [Builder.Object] private readonly Label lblRemaining;
        [Builder.Object] private readonly Entry txtServiceTag;
        [Builder.Object] private readonly Entry txtSupportServiceLevel;
        [Builder.Object] private readonly Gtk.CheckButton chkWarrantyDate;
        [Builder.Object] private readonly Button butWarranty;
        
        #pragma warning restore 649

        private readonly Connection connection;
        /// <summary>
        /// Both dates always hold a value, even when their check button is off, so the calendar and
        /// labels always have a date to show.
        /// </summary>
        private DateTime purchaseDateTime;
        private DateTime warrantyDateTime;
        /// <summary>
        /// isVendorLinked is set only in OnContactModeChanged, so it stays false until that handler
        /// runs.
        /// </summary>
        private bool isVendorLinked;

        public ConnectionAssetSettingsPurchaseView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.AssetSettings.ConnectionAssetSettingsPurchaseView")) { }

        private ConnectionAssetSettingsPurchaseView(Connection connection, Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle) 
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            LoadSettings();
            // SetControlStates runs after LoadSettings so the initial visibility and labels
            // reflect the loaded dates and check states.
            SetControlStates();
        }

        public bool Save() 
        {
            if (connection == null || !SecurityManager.CanViewInformations)
                return false;

            // An unchecked date is stored as null even though the field still holds a date. For
            // example, unchecking the warranty date clears Warranty, while warrantyDateTime keeps
            // its value.
            connection.MetaInformation.PurchaseDate = chkPurchaseDate.Active ? purchaseDateTime : (DateTime?) null;
            connection.MetaInformation.Warranty = chkWarrantyDate.Active ? warrantyDateTime : (DateTime?) null;

            // The vendor text is saved in either vendor mode, not only when it is visible.
            connection.MetaInformation.Vendor = txtVendor.Text;
            connection.MetaInformation.SerialNumber = txtSerialNumber.Text;

            connection.MetaInformation.ServiceTag = txtServiceTag.Text;
            connection.MetaInformation.SupportServiceLevel = txtSupportServiceLevel.Text;

            connection.MetaInformation.VendorMode = GetVendorMode();
            // The link is empty when not linked. When linked with no active row, GetVendorList
            // returns null and the stored value is null.
            connection.MetaInformation.VendorLinkID = isVendorLinked ? GetVendorList()?.ID.ToString() : string.Empty;

            return true;
        }

        private void LoadSettings() 
        {
            if (connection == null || !SecurityManager.CanViewInformations)
                return;

            if (connection.MetaInformation.PurchaseDate != null)
            {
                purchaseDateTime = connection.MetaInformation.PurchaseDate.GetValueOrDefault();
                chkPurchaseDate.Active = true;
            }
            else
            {
                // A missing date becomes today with its check button off, so Save stores null
                // again unless the user checks it.
                purchaseDateTime = DateTime.Now;
                chkPurchaseDate.Active = false;
            }

            if (connection.MetaInformation.Warranty != null)
            {
                warrantyDateTime = connection.MetaInformation.Warranty.GetValueOrDefault();
                chkWarrantyDate.Active = true;
            }
            else
            {
                warrantyDateTime = DateTime.Now;
                chkWarrantyDate.Active = false;
            }
                        
            txtVendor.Text = connection.MetaInformation.Vendor;
            txtSerialNumber.Text = connection.MetaInformation.SerialNumber;
            
            butPurchaseDate.Label = purchaseDateTime.ToShortDateString();
            txtServiceTag.Text = connection.MetaInformation.ServiceTag;
            txtSupportServiceLevel.Text = connection.MetaInformation.SupportServiceLevel;
            butWarranty.Label = warrantyDateTime.ToShortDateString();

            FillVendorMode();
            FillVendorList();
        }

        private void FillVendorMode()
        {
            EnumHelper.PopulateLocalized<VendorMode>(cbVendorMode, value => value == connection.MetaInformation.VendorMode);
        }

        private void FillVendorList() 
        {
            ListStore listStore = cbVendorList.Model as Gtk.ListStore;
            listStore?.Clear();

            // Vendor candidates come from ConnectionManager.Contacts. Column 1 holds the
            // Connection that GetVendorList and SelectVendor cast back. A model that is not a
            // ListStore yields TreeIter.Zero.
            foreach (var contact in ConnectionManager.Contacts) 
            {
                TreeIter itr = listStore?.AppendValues(contact.NameFull, contact) ?? TreeIter.Zero;

                // VendorLinkID is matched against the ID's string form, the same form Save writes.
                if (connection.MetaInformation.VendorLinkID == contact.ID.ToString()) 
                    cbVendorList.SetActiveIter(itr);
            }
        }

        private VendorMode GetVendorMode() 
        {
            // With no active row the mode falls back to Detail.
            if (!cbVendorMode.GetActiveIter(out var itr))
                return VendorMode.Detail;

            return (VendorMode)cbVendorMode.Model.GetValue(itr, 1);
        }

        private Connection GetVendorList() 
        {
            if (!cbVendorList.GetActiveIter(out var itr))
                return null;

            return (Connection)cbVendorList.Model.GetValue(itr, 1);
        }

        private void OnContactModeChanged(object sender, EventArgs args) 
        {
            // Only VendorMode.Linked counts as linked.
            isVendorLinked = GetVendorMode() == VendorMode.Linked;

            SetControlStates();
        }

        private void SelectVendor(Connection vendorToSelect)
        {
            ListStore liststore = cbVendorList.Model as Gtk.ListStore;

            if (liststore == null || vendorToSelect == null)
                return;

            // This scans the rows from the first one and selects the first whose Connection ID
            // matches. If none matches, the selection is left as it was.
            if (liststore.GetIterFirst(out var itr))
            {
                do
                {
                    if (((Connection)liststore.GetValue(itr, 1)).ID == vendorToSelect.ID)
                    {
                        cbVendorList.SetActiveIter(itr);
                        return;
                    }
                } while (liststore.IterNext(ref itr));
            }
        }

        private void OnBrowseVendor(object sender, EventArgs args) 
        {
            if (!isVendorLinked)
                return;
            
            // Only Contact connections are offered. SelectVendor ignores a null result.
            var contacts = ConnectionManager.FindConnections(ConnectionContent.Contact);
            SelectVendor(UIManager.ShowSelectEntry(contacts, UIResources.gbContactList, ImageResources.RibbonContactLarge));
        }

        private void OnDateChecked(object sender, EventArgs args) 
        {
            SetControlStates();
        }

        private void OnPurchaseDate(object sender, EventArgs args) 
        {
            // The calendar is seeded with the current purchase date, and the popover is anchored
            // to the purchase button so OnDaySelected knows which date to update.
            calDateSelection.Date = purchaseDateTime;
            popOverDateSelection.RelativeTo = butPurchaseDate;
            popOverDateSelection.Show();
        }

        private void OnWarranty(object sender, EventArgs args) 
        {
            calDateSelection.Date = warrantyDateTime;
            popOverDateSelection.RelativeTo = butWarranty;
            popOverDateSelection.Show();
        }

        private void OnDaySelected(object sender, EventArgs args)
        {
            // Any anchor other than the purchase button is treated as the warranty button.
            if (popOverDateSelection.RelativeTo == butPurchaseDate)
            {
                purchaseDateTime = calDateSelection.Date;
                butPurchaseDate.Label = purchaseDateTime.ToShortDateString();
            }
            else
            {
                warrantyDateTime = calDateSelection.Date;
                butWarranty.Label = warrantyDateTime.ToShortDateString();
            }
            
            popOverDateSelection.Hide();

            // This recomputes the age and remaining labels from the newly chosen date.
            SetControlStates();
        }

        private void SetControlStates() 
        {
            cbVendorList.Visible = butBrowseVendorList.Visible = isVendorLinked;
            txtVendor.Visible = !isVendorLinked;

            // Each check button enables its date button and caption label and shows or hides its
            // computed label in one chained assignment.
            butPurchaseDate.Sensitive = lblAge.Sensitive = lblHardwareAge.Visible = chkPurchaseDate.Active;
            butWarranty.Sensitive = lblRemaining.Sensitive = lblRemainingWarranty.Visible = chkWarrantyDate.Active;

            // Both labels are recomputed from the stored dates even when they are hidden.
            lblHardwareAge.Text = FormatManager.GetAge(purchaseDateTime, false);
            lblRemainingWarranty.Text = FormatManager.GetRemaining(warrantyDateTime, false);
        }
    }
}
