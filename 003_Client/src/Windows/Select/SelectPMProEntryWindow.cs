/*
 * Lets the user pick an account from the password manager reached through PMProManager, using the
 * connection's web URL, port and auth token. LoadItemsInTreeView fills a two-level TreeStore:
 * resource rows carry null in the info column, and account rows carry a PMProCredentialInfo. The
 * rows are shown through a TreeModelFilter whose visibility function combines the search text with
 * the filter mode chosen in the combo. The OK button is enabled only while an account row is
 * selected, and the public properties then expose that account's IDs and names.
 */
using System;
using System.Linq;

using Gdk;

using Gtk;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using Exception = System.Exception;

using Client.Helpers;

namespace Client.Windows.Select
{
    public class SelectPMProEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// Store layout: column 0 holds the name, column 1 the icon, and column 2 the
        /// PMProCredentialInfo, which is null on resource rows.
        /// </summary>
        private const int PMPROENTRY_NAME_COLUMN = 0;
        private const int PMPROENTRY_VALUE_COLUMN = 2;
        /// <summary>
        /// Index in the filter combo's model where the enum value is kept.
        /// </summary>
        private const int FILTERMODE_VALUE_COLUMN = 1;
        
#pragma warning disable 649
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;
        [Builder.Object] private readonly ComboBox cbFilterType;
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeStore entryStore;
        [Builder.Object] private readonly TreeModelFilter filterStore;
        [Builder.Object] private readonly TreeView treeVault;
        
        private readonly CredentialsConnection Connection;
        /// <summary>
        /// Read by the visibility function and set only by OnFilterTypeChanged.
        /// </summary>
        private PasswordManagerProFilterMode currentFilterMode;

        public SelectPMProEntryWindow(CredentialsConnection connection)
            : this (connection, BuilderHelper.CreateBuilder("Windows.Select.SelectPMProEntryWindow"))
#pragma warning restore 649
        {

        }
        
        private SelectPMProEntryWindow(CredentialsConnection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            Connection = connection;

            // The predicate passed here is true only for the All mode.
            cbFilterType.PopulateLocalized((PasswordManagerProFilterMode mode)=> mode == PasswordManagerProFilterMode.All);

            // Called for each row when the filter is re-evaluated. Matching is a case-insensitive
            // substring test, so an empty search matches every row that has a name.
            filterStore.VisibleFunc = (model, iter) =>
            {
                bool visible = true;

                bool resourceNameVisible = (model.GetValue(iter, PMPROENTRY_NAME_COLUMN) as string)?.ToUpper().Contains(txtSearch.Text.ToUpper()) ?? false;
                PMProCredentialInfo info = model.GetValue(iter, PMPROENTRY_VALUE_COLUMN) as PMProCredentialInfo;
                

                switch (currentFilterMode)
                {
                    case PasswordManagerProFilterMode.All:
                    case PasswordManagerProFilterMode.ResourceOnly:
                        // Resource rows have null info, so in these modes every resource row stays
                        // visible and account rows show only when their name matches. For example,
                        // searching "adm" keeps account "Admin" and hides "backup".
                        visible = resourceNameVisible || info == null;
                        break;
                    case PasswordManagerProFilterMode.AccountOnly:
                        // Every account row passes here, and a resource row passes only when its
                        // own name matches. Because a filtered tree hides the children of a hidden
                        // parent, accounts appear only under matching resources.
                        visible = resourceNameVisible || info != null;
                        break;
                    case PasswordManagerProFilterMode.AccountChildNode:
                        
                        bool childEntryVisible = false;

                        // Only direct children are checked, and the loop stops at the first child
                        // whose name matches.
                        if (model.IterHasChild(iter))
                        {
                            for (int i = 0; i < model.IterNChildren(iter); i++)
                            {
                                if (model.IterNthChild(out TreeIter childIter, iter, i))
                                {
                                    childEntryVisible = (model.GetValue(childIter, PMPROENTRY_NAME_COLUMN) as string)?.ToUpper().Contains(txtSearch.Text.ToUpper()) ?? false;

                                    if (childEntryVisible)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // A resource row therefore stays when it or any of its accounts matches.
                        // Account rows have no children, so they pass only on their own name.
                        visible = childEntryVisible || resourceNameVisible;
                        break;
                    default:
                        break;
                }

                return visible;
            };

            // Loads the entries when the dialog opens, by clicking the refresh button.
            butRefresh.Click();
        }

        /// <summary>
        /// Returns an empty string when nothing is selected or a resource row is selected; the
        /// other three properties behave the same way.
        /// </summary>
        public string ResourceName => SelectedPMCredential?.ResourcesName ?? string.Empty;

        public string ResourceID => SelectedPMCredential?.ResourcesID ?? string.Empty;

        public string AccountName => SelectedPMCredential?.AccountName ?? string.Empty;

        public string AccountID => SelectedPMCredential?.AccountID ?? string.Empty;

        private PMProCredentialInfo SelectedPMCredential
        {
            get
            {
                // The selection is read from the view's model, which is the filter, so the value
                // comes from the visible row.
                if (!treeVault.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
                {
                    return null;
                }

                return model.GetValue(iter, PMPROENTRY_VALUE_COLUMN) as PMProCredentialInfo;
            }
        }

        private string PMProWebUrlWithPort
        {
            get
            {
                // With the resolve option off, the stored URL is used as it is, with the port
                // appended.
                if (!OptionManager.Options.ResolvePMProURLIntoIPAddress)
                {
                    return Connection.PMProWebUrl.AddPortToURL(Connection.PMProPort);
                }
                try
                {
                    Uri uri = new Uri(Connection.PMProWebUrl);
                    if (PingManager.GetResolvedConnetionIPAddress(uri.Host, out var address))
                    {
                        // This rewrites the connection's stored URL, so the resolved address
                        // replaces the host for this read and for every later one.
                        Connection.PMProWebUrl = Connection.PMProWebUrl.Replace(uri.Host, address.ToString());
                    }
                }
                catch (Exception ex)
                {
                    UIManager.ShowErrorMessage(ex.Message);
                    LogManager.LogSilentError(ex);
                    // After the error is shown and logged, an empty URL is returned.
                    return string.Empty;
                }
                return Connection.PMProWebUrl.AddPortToURL(Connection.PMProPort);
            }
        }

        private void LoadItemsInTreeView()
        {
            // The URL property is evaluated here and again for every resource's account request
            // below, so with resolving on, each evaluation repeats the host lookup.
            var pmResources = PMProManager.GetResources(PMProWebUrlWithPort, Connection.PMProAuthToken);

            if (pmResources.IsNullOrEmpty())
            {
                return;
            }

            foreach (var resources in pmResources)
            {
                // A resource row takes its name from the pair's Value and stores null in column 2,
                // so it can never be returned as a selection.
                var parentIter = entryStore.AppendValues(resources.Value, ImageResources.NavAllSmall.ToPixbuf(), null);

                // The pair's Key is the resource ID passed to the account request.
                var accounts = PMProManager.GetAccounts(PMProWebUrlWithPort, resources.Key, Connection.PMProAuthToken);

                foreach (var account in accounts)
                {
                    PMProCredentialInfo info = new PMProCredentialInfo
                    {
                        ResourcesID = resources.Key,
                        ResourcesName = resources.Value,
                        AccountID = account.Key,
                        AccountName = account.Value
                    };

                    entryStore.AppendValues(parentIter, info.AccountName, ImageResources.CredentialPMProSmall.ToPixbuf(), info);
                }
            }
        }

        private void OnRefreshEntries(object sender, EventArgs args)
        {
            // The search is cleared first so the reloaded tree is not filtered by the old text.
            txtSearch.Text = string.Empty;
            entryStore.Clear();
            LoadItemsInTreeView();

            // Refiltering re-runs the visibility function over the newly loaded rows.
            filterStore.Refilter();

            treeVault.ExpandAll();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            filterStore.Refilter();

            treeVault.ExpandAll();
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            // Only account rows carry info, so selecting a resource row disables OK.
            butOk.Sensitive = SelectedPMCredential != null;
        }

        private void OnFilterTypeChanged(object sender, EventArgs args)
        {
            if (!cbFilterType.GetActiveIter(out TreeIter iter))
            {
                return;
            }

            // The new mode takes effect the next time the filter is re-evaluated.
            currentFilterMode = (PasswordManagerProFilterMode) cbFilterType.Model.GetValue(iter, FILTERMODE_VALUE_COLUMN);
        }

        private void OnExpendAll(object sender, EventArgs args)
        {
            treeVault.ExpandAll();
        }

        private void OnCollapseAll(object sender, EventArgs args)
        {
            treeVault.CollapseAll();
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            // Activating a resource row does nothing because OK is disabled for it.
            if (butOk.Sensitive)
            {
                butOk.Click();
            }
        }

        private class PMProCredentialInfo
        {
            public string AccountID { get; set; }

            public string AccountName { get; set; }

            public string ResourcesID { get; set; }

            public string ResourcesName { get; set; }
        }
    }
}
