/*
 * Edits how a connection's meta information names its contact. ContactMode decides the layout: in
 * View mode a list of contacts, a browse button and a reference InformationContactView are shown,
 * and otherwise an InformationContactView bound to the connection itself is shown. isViewMode is
 * set only in OnContactModeChanged and is read by Save, SetControlStates and the list and browse
 * handlers, so it stays false until that handler runs. Save writes both embedded views before
 * storing the mode and the linked contact's ID.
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
    public class ConnectionAssetSettingsContactView : Grid, Interfaces.ISettingPage 
    {
        #pragma warning disable 649

        [Builder.Object] private readonly Box boxInfoContact;
        [Builder.Object] private readonly ComboBox cbContactMode;
        [Builder.Object] private readonly ComboBox cbContactList;
        [Builder.Object] private readonly Button butBrowseContactList;

        #pragma warning restore 649

        private readonly Connection connection;
        private bool isViewMode;

        private Views.Connections.ContactSettings.InformationContactView defaultInfoContact;
        private Views.Connections.ContactSettings.InformationContactView referenceInfoContact;

        public ConnectionAssetSettingsContactView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.AssetSettings.ConnectionAssetSettingsContactView")) { }

        private ConnectionAssetSettingsContactView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle) 
        {
            // Autoconnect must run first because it fills the [Builder.Object] fields, which are
            // null until then and are used by every later step.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            
            defaultInfoContact = new Views.Connections.ContactSettings.InformationContactView(this.connection, false);
            referenceInfoContact = new Views.Connections.ContactSettings.InformationContactView(null, true);

            boxInfoContact.Add(defaultInfoContact);
            boxInfoContact.Add(referenceInfoContact);

            LoadSettings();
        }

        public bool Save() 
        {
            // This is the same guard LoadSettings uses, so a page that loaded nothing never writes
            // its empty controls back.
            if (connection == null || !SecurityManager.CanViewInformations)
                return false;

            // The reference view is saved first, then the default one. If either returns false,
            // Save stops before ContactMode or ContactLinkID is touched.
            if (!referenceInfoContact.Save())
                return false;
            
            if (!defaultInfoContact.Save())
                return false;

            connection.MetaInformation.ContactMode = GetContactMode();
            // The link is cleared to an empty string outside View mode. In View mode with no row
            // active, GetContactList returns null and the null-conditional stores null.
            connection.MetaInformation.ContactLinkID = isViewMode ? GetContactList()?.ID.ToString() : string.Empty;

            return true;
        }

        private void LoadSettings() 
        {
            if (connection == null || !SecurityManager.CanViewInformations)
                return;

            FillContactMode();
            FillContactList();
        }

        private void FillContactMode()
        {
            // The predicate compares each ContactMode value with the stored one.
            EnumHelper.PopulateLocalized<ContactMode>(cbContactMode, value => value == connection.MetaInformation.ContactMode);
        }

        private void FillContactList() 
        {
            ListStore listStore = cbContactList.Model as Gtk.ListStore;
            listStore?.Clear();

            foreach (var contact in ConnectionManager.Contacts) 
            {
                // Column 1 holds the Connection object itself, which GetContactList and
                // SelectContact cast back. If the model is not a ListStore, nothing is appended
                // and TreeIter.Zero is used.
                TreeIter itr = listStore?.AppendValues(contact.NameFull, contact) ?? TreeIter.Zero;

                // The stored link is a string, so each ID is compared through ToString, the same
                // form Save writes.
                if (connection.MetaInformation.ContactLinkID == contact.ID.ToString()) 
                    cbContactList.SetActiveIter(itr);
            }
        }

        private ContactMode GetContactMode() 
        {
            // With no active row the mode falls back to Detail.
            if (!cbContactMode.GetActiveIter(out var itr))
                return ContactMode.Detail;

            return (ContactMode)cbContactMode.Model.GetValue(itr, 1);
        }

        private Connection GetContactList() 
        {
            if (!cbContactList.GetActiveIter(out var itr))
                return null;

            return (Connection)cbContactList.Model.GetValue(itr, 1);
        }

        private void OnContactModeChanged(object sender, EventArgs args) 
        {
            isViewMode = GetContactMode() == ContactMode.View;

            SetControlStates();
        }

        private void OnContactListChanged(object sender, EventArgs args)
        {
            if (!isViewMode)
                return;

            // The selected entry is looked up again by its ID string before the reference view is
            // loaded from it.
            referenceInfoContact.LoadSettings(ConnectionManager.FindConnection(GetContactList().ID.ToString()));
        }
        
        private void SelectContact(Connection contactToSelect)
        {
            ListStore liststore = cbContactList.Model as Gtk.ListStore;

            if (liststore == null || contactToSelect == null)
                return;

            // This is a linear scan from the first row. It selects the first row whose Connection
            // ID matches and stops there, and it leaves the selection unchanged when nothing
            // matches.
            if (liststore.GetIterFirst(out var itr))
            {
                do
                {
                    if (((Connection)liststore.GetValue(itr, 1)).ID == contactToSelect.ID)
                    {
                        cbContactList.SetActiveIter(itr);
                        return;
                    }
                } while (liststore.IterNext(ref itr));
            }
        }

        private void OnBrowseContact(object sender, EventArgs args) 
        {
            if (!isViewMode)
                return;
            
            // Only connections whose content is Contact are offered. SelectContact ignores a null
            // result.
            var contacts = ConnectionManager.FindConnections(ConnectionContent.Contact);
            SelectContact(UIManager.ShowSelectEntry(contacts, UIResources.gbContactList, ImageResources.RibbonContactLarge));
        }

        private void SetControlStates() 
        {
            // This chained assignment gives the list, the browse button and the reference view the
            // same visibility, and the default view always takes the opposite.
            cbContactList.Visible = butBrowseContactList.Visible = referenceInfoContact.Visible = isViewMode;
            defaultInfoContact.Visible = !isViewMode;
        }
    }
}
