/*
 * Lists the entry types a new entry can have, narrowed by a search field, and creates a new entry
 * of the chosen type. Kind turns the requested kind, or the child flag, into the connection type
 * used both to fetch descriptors and to create the entry. Changing AddConnectionType or IsChild
 * reloads the list, which clears the selection and disables OK until a row is chosen again. OK, or
 * activating a row, creates the entry; if that fails, an error is shown and the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using ConnectionTypeService = Daldevel.RemoteDesktopManager.Kernel.ConnectionTypeService;

namespace Client.Windows
{
    /// <summary>
    /// Picks the type of a new entry among the kinds of entry asked for (sessions, credentials, data entries,
    /// documents or folders), with a search field; on OK, <see cref="SelectedConnection"/> is a new entry of that type
    /// (not saved, not edited yet). The dialog answers <see cref="ResponseType.Accept"/> on OK.
    /// </summary>
    public class AddConnectionWindow : BaseModalDialog
    {
        /// <summary>
        /// Column indexes of descriptorStore: icon, name, and the descriptor object itself, which
        /// selection and search read back.
        /// </summary>
        private const int ColumnImage = 0;
        private const int ColumnName = 1;
        private const int ColumnDescriptor = 2;

#pragma warning disable CS0649
        /// <summary>
        /// Builder.Autoconnect fills these from the layout objects with the same ids, so the
        /// compiler warning about fields never assigned is turned off.
        /// </summary>
        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView tvDescriptors;
        [Builder.Object] private readonly ListStore descriptorStore;
        [Builder.Object] private readonly Button btnOk;
#pragma warning restore CS0649

        private AddConnectionType addConnectionType = AddConnectionType.Connection;
        private bool isChild;
        private TreeModelFilter filter;

        public AddConnectionWindow() : this(BuilderHelper.CreateBuilder("Windows.AddConnectionWindow"))
        {
        }

        private AddConnectionWindow(Builder builder) : base(builder.GetObject(nameof(AddConnectionWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The tree shows the filtered model, not the store, so rows hidden by IsVisibleRow
            // stay in the store and come back when the search changes.
            this.filter = new TreeModelFilter(this.descriptorStore, null) { VisibleFunc = this.IsVisibleRow };
            this.tvDescriptors.Model = this.filter;
            this.LoadDescriptors();
        }

        /// <summary>The kind of entry to create; <see cref="AddConnectionType.Entry"/> and Connection list the session types.</summary>
        public AddConnectionType AddConnectionType
        {
            get => this.addConnectionType;
            set
            {
                this.addConnectionType = value;
                this.LoadDescriptors();
            }
        }

        /// <summary>The entry is created under another entry (a sub-connection): only session types are offered.</summary>
        public bool IsChild
        {
            get => this.isChild;
            set
            {
                this.isChild = value;
                this.LoadDescriptors();
            }
        }

        public IConnectionTypeDescriptor SelectedDescriptor { get; private set; }

        public Connection SelectedConnection { get; private set; }

        private ConnectionType Kind
        {
            get
            {
                // A child entry is always a session type, whatever AddConnectionType says.
                if (this.isChild)
                {
                    return ConnectionType.None;
                }

                switch (this.addConnectionType)
                {
                    case AddConnectionType.Credential:
                        return ConnectionType.Credential;
                    case AddConnectionType.Data:
                        return ConnectionType.DataEntry;
                    case AddConnectionType.Document:
                        return ConnectionType.Document;
                    case AddConnectionType.Group:
                        return ConnectionType.Group;
                    // Connection, Entry and any other value fall to None, which lists the session
                    // types.
                    default:
                        return ConnectionType.None;
                }
            }
        }

        private void LoadDescriptors()
        {
            this.descriptorStore.Clear();
            this.SelectedDescriptor = null;
            this.btnOk.Sensitive = false;

            // A null list from the service counts as empty.
            IConnectionTypeDescriptor[] descriptors = ConnectionTypeService.GetDescriptors(this.Kind) ?? new IConnectionTypeDescriptor[0];
            // Null, unsupported and deprecated descriptors are left out; the rest are sorted by
            // name, case-insensitively in the current culture.
            foreach (IConnectionTypeDescriptor descriptor in descriptors.Where(d => d != null && d.IsSupported && !d.IsDeprecated)
                         .OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase))
            {
                this.descriptorStore.AppendValues(descriptor.DefaultSmallImage?.ToPixbuf(), descriptor.Name, descriptor);
            }

            // Refilter applies the current search text to the newly loaded rows.
            this.filter.Refilter();
        }

        private bool IsVisibleRow(ITreeModel model, TreeIter iter)
        {
            string search = this.txtSearch.Text?.Trim();
            // A blank or whitespace-only search shows every row.
            if (string.IsNullOrEmpty(search))
            {
                return true;
            }

            if (!(model.GetValue(iter, ColumnDescriptor) is IConnectionTypeDescriptor descriptor))
            {
                return false;
            }

            // A row matches when the search is a case-insensitive substring of its name, display
            // name or any keyword; for example, "ssh" matches the name "SSH Shell".
            return Contains(descriptor.Name, search)
                   || Contains(descriptor.DisplayName, search)
                   || (descriptor.Keywords ?? new string[0]).Any(k => Contains(k, search));
        }

        private static bool Contains(string text, string search)
        {
            // Null or empty text never matches.
            return !string.IsNullOrEmpty(text) && text.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private void OnSearchChanged(object sender, EventArgs args)
        {
            this.filter.Refilter();
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            this.SelectedDescriptor = this.tvDescriptors.Selection.GetSelected(out ITreeModel model, out TreeIter iter)
                ? model.GetValue(iter, ColumnDescriptor) as IConnectionTypeDescriptor
                : null;
            this.btnOk.Sensitive = this.SelectedDescriptor != null;
        }

        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            this.OnOk(sender, args);
        }

        private void OnOk(object sender, EventArgs args)
        {
            if (this.SelectedDescriptor == null)
            {
                return;
            }

            // On a null result the error is shown and the dialog stays open, so the user can try
            // again.
            this.SelectedConnection = ActionManager.CreateConnection(this.SelectedDescriptor, this.Kind, string.Empty);
            if (this.SelectedConnection == null)
            {
                UIManager.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToCreateTheEntryNoDataSourceIsOpen);
                return;
            }

            // Respond comes before Hide, so the caller gets Accept; the dialog is only hidden, and
            // SelectedConnection stays readable.
            this.Respond(ResponseType.Accept);
            this.Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            // Clears any entry created earlier, so a cancelled dialog never hands one back.
            this.SelectedConnection = null;
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }
    }
}
