/*
 * Shows the rows of a display table in a list so the user can pick one, and hands the picked row
 * back through SelectedDisplay. The constructor loads the widgets from a builder, fills the list
 * store through ReadTable and translates the four column headers. A double click or the save
 * handler then reads the selected row. Cancel, or saving with nothing selected, responds Cancel
 * and leaves SelectedDisplay null.
 */
using System.Linq;
using Client.Helpers;
using Core;
using LocalizationManager = Daldevel.RemoteDesktopManager.Managers.LocalizationManager;
using TreeViewExtension = Client.Helpers.TreeViewExtension;
using WidgetExtension = Client.Helpers.WidgetExtension;
using Gtk;

namespace Client.Windows
{
    public class DisplaySelectionWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly TreeView tvDisplays;

        public DisplaySelectionWindow(DataTable table) : this(table, BuilderHelper.CreateBuilder("Windows." + nameof(Client.Windows.DisplaySelectionWindow))){}

        private DisplaySelectionWindow(DataTable table, Builder builder) : base(builder.GetObject("DisplaySelectionWindow").Handle)
        {
			
            builder.Autoconnect(this);
            this.Translate();

            // The model is cast to ListStore directly, so ReadTable always fills the store that
            // the builder defines.
            this.ReadTable(table, (ListStore)this.tvDisplays.Model);

            this.tvDisplays.Columns[0].Title = LocalizationManager.Source.GetTranslation("gbDisplayNo", LocalizationManager.UICulture);
            this.tvDisplays.Columns[1].Title = LocalizationManager.Source.GetTranslation("gbIsPrimary", LocalizationManager.UICulture);
            this.tvDisplays.Columns[2].Title = LocalizationManager.Source.GetTranslation("gbHeight", LocalizationManager.UICulture);
            this.tvDisplays.Columns[3].Title = LocalizationManager.Source.GetTranslation("gbWidth", LocalizationManager.UICulture);

        }

        public DataRow SelectedDisplay { get; private set; }

        /// <summary>
        /// Each row's dictionary values fill the leading columns in their stored order. Column 4
        /// keeps the row object itself, so OnSave can return it unchanged. A null table leaves the
        /// list empty.
        /// </summary>
        private void ReadTable(DataTable table, ListStore store)
        {
            if (table != null)
            {
                foreach (DataRow row in Enumerable.Cast<DataRow>(table.Rows))
                {
                    var iter = store.AppendValues(((System.Collections.Generic.Dictionary<string, object>)row).Values.ToArray());
                    store.SetValue(iter, 4, row);
                }
            }
        }

        /// <summary>
        /// A double click on the list acts like pressing save, while a single click only changes
        /// the selection.
        /// </summary>
        public void OnButtonClick(object sender, ButtonPressEventArgs args)
        {
            if (args.Event.Type == Gdk.EventType.TwoButtonPress)
            {
                this.OnSave(sender, args);
            }
        }

        private void OnCancel(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnSave(object sender, System.EventArgs args)
        {
            TreeIter iter;

            ListStore store = this.tvDisplays.Model as ListStore;

            // With nothing selected the dialog ends as a cancel rather than an apply, so callers
            // must check the response before they use SelectedDisplay.
            if (!this.tvDisplays.Selection.GetSelected(out iter))
            {
                this.Respond(ResponseType.Cancel);
                Hide();
                return;
            }

            this.SelectedDisplay = (DataRow)store?.GetValue(iter, 4);

            this.Respond(ResponseType.Apply);
            Hide();
        }

    }
}
