/*
 * Dialog that lists keyboard entries from a DataTable, sorted by name. After an Ok response the
 * chosen row is available through Keyboard. Cancel and the default button respond Cancel and None
 * and leave Keyboard unset.
 */
using System;
using System.Linq;
using Core;
using Gtk;
using Client.Helpers;

namespace Client.Windows
{
    public class KeyboardSelectionWindow : BaseModalDialog
    {
        public KeyboardSelectionWindow(DataTable table) : this(table, BuilderHelper.CreateBuilder("Windows.KeyboardSelectionWindow")) { }

        KeyboardSelectionWindow(DataTable table, Builder builder) : base(builder.GetObject("KeyboardSelectionWindow").Handle)
        {

            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // If the tree view's model is not a ListStore, ReadTable returns and the list stays
            // empty.
            ReadTable(table, tvKeyboards.Model as ListStore);
        }

        private void ReadTable(DataTable table, ListStore store)
        {
            if (store is null)
                return;

            // The sort is ordinal and ignores case, so "abc" comes before "ABD". Each Name value
            // is cast to string.
            table.Rows.Sort((x, y) => String.Compare((string)x["Name"], (string)y["Name"], StringComparison.OrdinalIgnoreCase));

            foreach (var row in table.Rows)
            {
                var treeIter = store.AppendValues(row.Values.ToArray());
                // Column 3 holds the DataRow itself, so OnOk can return the original row rather
                // than the values shown in the list.
                store.SetValue(treeIter, 3, row);
            }
        }

        [Builder.Object]
        TreeView tvKeyboards;

        protected virtual void OnRowActivate(object sender, RowActivatedArgs args)
        {
            // Activating a row follows the same path as pressing the Ok button.
            OnOk(sender, null);
        }

        public DataRow Keyboard { get; private set; }

        protected virtual void OnDefault(object sender, EventArgs args)
        {
            Respond(ResponseType.None);

            Hide();
        }

        protected virtual void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);

            Hide();
        }

        protected virtual void OnOk(object sender, EventArgs args)
        {
            var model = tvKeyboards.Model as ListStore;

            tvKeyboards.Selection.GetSelected(out TreeIter iter);

            Keyboard = model?.GetValue(iter, 3) as DataRow;

            Respond(ResponseType.Ok);

            Hide();
        }
    }
}
