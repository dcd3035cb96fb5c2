/*
 * Shows the rows of a DataTable in a modal list and hands back the row the user picks. The
 * constructor builds one tree-view column per ColumnBinding, rendering image bindings as pixbufs
 * and all others as text, and adds one extra trailing store column that holds the source DataRow.
 * ReadTable then copies each row's bound fields into the store. Activating a row or pressing OK
 * reads that trailing column of the selected row into Database and responds Ok, while Cancel
 * responds Cancel and leaves Database untouched.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

using Gdk;
using Gtk;

using DataColumn = System.Data.DataColumn;

using Client.Helpers;

namespace Client.Windows.Select
{
    public class SelectFromListWindow : BaseModalDialog
    {
#pragma warning disable 649
        [Builder.Object] private TreeView tvDatabase;
#pragma warning restore 649

        public SelectFromListWindow(DataTable table, ColumnBinding[] bindings)
            : this(table, bindings, BuilderHelper.CreateBuilder("Windows.Select.SelectFromListWindow"))
        {
            
        }

        private SelectFromListWindow(DataTable table, ColumnBinding[] bindings, Builder builder)
            : base(builder.GetObject("SelectFromListWindow").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            int i = 0;

            // The capacity is one more than the number of bindings because the last store column
            // keeps the DataRow itself.
            List<Type> columnTypes = new List<Type>(bindings.Length + 1);

            foreach (var binding in bindings)
            {
                columnTypes.Add(binding is ImageColumnBinding ? typeof(Pixbuf) : typeof(string));

                if (binding is ImageColumnBinding)
                {
                    // i advances in step with columnTypes, so the view column for binding k reads
                    // store column k.
                    tvDatabase.AppendColumn(binding.HeaderText, new CellRendererPixbuf(), "pixbuf", i++);
                }
                else
                {
                    tvDatabase.AppendColumn(binding.HeaderText, new CellRendererText(), "text", i++);
                }
            }

            columnTypes.Add(typeof(DataRow));
            tvDatabase.Model = new ListStore(columnTypes.ToArray());

            // With three bindings, store columns 0–2 hold the displayed values and column 3 holds
            // the DataRow, so RowColumnIndex is 3.
            RowColumnIndex = bindings.Length;
            ReadTable(table, bindings);
        }

        public DataRow Database { get; private set; }

        private int RowColumnIndex { get; }

        private void ReadTable(DataTable table, ColumnBinding[] bindings)
        {
            // With no bindings nothing is added, and the list stays empty.
            if (!(tvDatabase.Model is ListStore store) || bindings == null || bindings.Length == 0)
            {
                return;
            }


            foreach (DataRow row in table.Rows)
            {
                TreeIter iter = store.Append();

                int j = 0;
                foreach (ColumnBinding binding in bindings)
                {
                    // Values are looked up by DataPropertyName, so each binding must name a column
                    // that exists in the table.
                    store.SetValue(iter, j++, row[binding.DataPropertyName]);
                }

                // After the inner loop j equals bindings.Length, which is RowColumnIndex.
                store.SetValue(iter, j, row);
            }
        }

        private void OnRowActivate(object sender, RowActivatedArgs args)
        {
            // Double-clicking a row takes the same path as pressing OK.
            OnOk(sender, null);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            var listStore = tvDatabase.Model as ListStore;

            // With no selection, Database keeps its earlier value (null on first use), yet the
            // dialog still responds Ok.
            if (tvDatabase.Selection.GetSelected(out var iter))
            {
                Database = listStore?.GetValue(iter, RowColumnIndex) as DataRow;
            }

            Respond(ResponseType.Ok);
            Hide();
        }
    }
}
