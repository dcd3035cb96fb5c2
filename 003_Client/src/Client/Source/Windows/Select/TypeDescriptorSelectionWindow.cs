/*
 * Lists the supported descriptors for one connection type and preselects the one equal to
 * currentDescriptor. Each row stores image, name, descriptor object and an integer. Selecting a
 * row copies its descriptor into SelectedDescriptor. Ok and row activation answer Ok only once a
 * descriptor has been stored, and Cancel clears it before answering.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using Client.Helpers;
using Gtk;
using ConnectionTypeService = Daldevel.RemoteDesktopManager.Kernel.ConnectionTypeService;

namespace Client.Windows.Select
{
    /// <summary>
    /// Window allowing the user to select a <see cref="IConnectionTypeDescriptor"/>.
    /// </summary>
    /// <seealso cref="Client.BaseModalDialog" />
    public class TypeDescriptorSelectionWindow : BaseModalDialog
    {
        #region Constants

        /// <summary>
        /// Position of the descriptor object in each row, the third value passed to AppendValues.
        /// </summary>
        private const int COLUMN_VALUE = 2;

        #endregion

        #region Widgets

        [Builder.Object]
        private TreeView tvTypeDescriptor = null;

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeDescriptorSelectionWindow"/> class.
        /// </summary>
        /// <param name="type">The connection type.</param>
        /// <param name="currentDescriptor">The default descriptor that must be selected.</param>
        public TypeDescriptorSelectionWindow(ConnectionType type,
            IConnectionTypeDescriptor currentDescriptor)
            : this(type, currentDescriptor, BuilderHelper.CreateBuilder("Windows.Select.TypeDescriptorSelectionWindow"))
        { }

        private TypeDescriptorSelectionWindow(ConnectionType type,
            IConnectionTypeDescriptor currentDescriptor,
            Builder builder)
            : base(builder.GetObject(nameof(TypeDescriptorSelectionWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            var list = tvTypeDescriptor.Model as ListStore;
            foreach (var descriptor in ConnectionTypeService.GetDescriptors(type))
            {
                // Unsupported descriptors get no row, so an unsupported currentDescriptor is never
                // preselected.
                if (descriptor.IsSupported)
                {
                    var iter = list?.AppendValues(descriptor.DefaultSmallImage.ToPixbuf(), descriptor.Name, descriptor, 5) ?? Gtk.TreeIter.Zero;

                    // Preselection relies on the descriptor's Equals, not on reference identity.
                    if (descriptor.Equals(currentDescriptor))
                    {
                        tvTypeDescriptor.Selection.SelectIter(iter);
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the selected descriptor.
        /// </summary>
        /// <value>The selected <see cref="IConnectionTypeDescriptor"/>.</value>
        public IConnectionTypeDescriptor SelectedDescriptor { get; private set; }

        #endregion

        #region Methods

        private void OnCancel(object sender, EventArgs args)
        {
            // Cleared so a caller reading SelectedDescriptor after Cancel gets null.
            SelectedDescriptor = null;
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnRowActivate(object sender, RowActivatedArgs args)
        {
            OnOk(sender, null);
        }

        private void OnOk(object sender, EventArgs args)
        {
            // With nothing stored yet, Ok does nothing and the dialog stays open.
            if (SelectedDescriptor == null) return;

            Respond(ResponseType.Ok);
            Hide();
        }

        /// <summary>
        /// Called when user selects descriptor.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnSelectionChanged(object sender, EventArgs args)
        {
            // When the selection becomes empty, GetSelected is false and SelectedDescriptor keeps
            // its previous value.
            if (tvTypeDescriptor.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
            {
                SelectedDescriptor = model.GetValue(iter, COLUMN_VALUE) as IConnectionTypeDescriptor;
            }
        }

        #endregion
    }
}
