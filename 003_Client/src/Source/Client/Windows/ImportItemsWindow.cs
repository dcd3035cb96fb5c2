/*
 * A modal dialog that lists connections for import in a checkbox tree so the user can choose which
 * ones to bring in. LoadItems sorts the candidates, drops any that are not valid connections, and
 * adds a row for each with its existing-session matches, checked by default. Each row stores its
 * ImportItem in a hidden model column. The user can edit a row's connection, toggle single rows,
 * select all, clear all, or select only rows with no existing sessions. SelectedImportItems then
 * collects the checked items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using Pango;
using ImportExportService = Daldevel.RemoteDesktopManager.Kernel.ImportExportService;
using RemoteDesktopManager.AddOn;

namespace Client.Windows
{
    public class ImportItemsWindow : BaseModalDialog
    {
        #region BuilderControls
        [Builder.Object] private readonly TreeView treeImports;
        [Builder.Object] private readonly ListStore storeImports;
        [Builder.Object] private readonly Button butSelectAll;
        #endregion

        /// <summary>
        /// Model column indices in the ListStore; MODEL_COLUMN_IMPORTITEM holds the ImportItem
        /// object and is not shown.
        /// </summary>
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_ENTRYTYPE = 1;
        private const int MODEL_COLUMN_HOST = 2;
        private const int MODEL_COLUMN_FOLDER = 3;
        private const int MODEL_COLUMN_EXISTINGSESSIONS = 4;
        private const int MODEL_COLUMN_SOURCE = 5;
        private const int MODEL_COLUMN_SELECTED = 6;
        private const int MODEL_COLUMN_IMPORTITEM = 7;

        /// <summary>
        /// Tree view column indices; column 0 is the checkbox, so these differ from the model
        /// indices.
        /// </summary>
        private const int TREE_COLUMN_SELECTED = 0;
        private const int TREE_COLUMN_NAME = 1;
        private const int TREE_COLUMN_ENTRYTYPE = 2;
        private const int TREE_COLUMN_HOST = 3;
        private const int TREE_COLUMN_FOLDER = 4;
        private const int TREE_COLUMN_EXISTINGSESSIONS = 5;
        private const int TREE_COLUMN_SOURCE = 6;

        public ImportItemsWindow() : this(BuilderHelper.CreateBuilder("Windows.ImportItemsWindow"))
        {
        }

        private ImportItemsWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            treeImports.Columns[TREE_COLUMN_NAME].Title = UIResources.gbName;
            treeImports.Columns[TREE_COLUMN_ENTRYTYPE].Title = UIResources.gbEntryType;
            treeImports.Columns[TREE_COLUMN_HOST].Title = UIResources.gbHost;
            treeImports.Columns[TREE_COLUMN_FOLDER].Title = UIResources.gbFolder;
            treeImports.Columns[TREE_COLUMN_EXISTINGSESSIONS].Title = UIResources.gbExistingSessions;
            treeImports.Columns[TREE_COLUMN_SOURCE].Title = UIResources.gbSource;

            // Skip(1) passes over the checkbox column; each text column is capped at 30 characters
            // wide and cut with an ellipsis at the end.
            treeImports.Columns.Skip(1).ForEach(column => column.Cells.ForEach(cell =>
            {
                if (cell is CellRendererText text)
                {
                    text.WidthChars = 30;
                    text.Ellipsize = EllipsizeMode.End;
                }
            }));
        }

        public ImportItem[] SelectedImportItems
        {
            get
            {
                var items = new List<ImportItem>();

                // Visits every row, since the callback always returns false and returning false
                // lets Foreach continue; rows come back in store order.
                storeImports.Foreach((model, path, iter) =>
                {
                    if ((bool)model.GetValue(iter, MODEL_COLUMN_SELECTED))
                    {
                        items.Add((ImportItem)model.GetValue(iter, MODEL_COLUMN_IMPORTITEM));
                    }

                    return false;
                });

                return items.ToArray();
            }
        }

        public void LoadItems(ImportItem[] items)
        {
            // Sorts the caller's array in place, ordinal by Group and then by Name, e.g. (A, z)
            // comes before (B, a), and (A, a) before (A, b).
            Array.Sort(items, (item1, item2) =>
            {
                return item1.Group == item2.Group
                    ? String.CompareOrdinal(item1.Name, item2.Name)
                    : String.CompareOrdinal(item1.Group, item2.Group);
            });

            foreach (var item in items)
            {
                // Items whose Tag is not a Connection, or whose connection type the descriptor
                // rejects, get no row and can never be selected.
                if (!(item.Tag is Connection connection))
                {
                    continue;
                }

                if (!ApplicationManager.Descriptor.IsValidConnectionType(connection.ConnectionType))
                {
                    continue;
                }

                // The match list is stored on the item as well as in the row, and an empty or
                // whitespace value marks the row as new for OnSelectNew.
                item.ExistList = ImportExportService.ExistList(connection.Host, connection.Host);
                storeImports.AppendValues(item.Name, connection.ConnectionTypeName, item.Host,
                    connection.Group, item.ExistList, connection.ImportSource, true, item);
            }
        }

        private void OnEdit(object sender, EventArgs args)
        {
            // Acts only on the tree's selected row; with no row, no ImportItem or no Connection
            // tag, nothing happens.
            if (!treeImports.Selection.GetSelected(out var model, out var iter))
            {
                return;
            }

            if (!(model.GetValue(iter, MODEL_COLUMN_IMPORTITEM) is ImportItem item))
            {
                return;
            }

            if (!(item.Tag is Connection connection))
            {
                return;
            }

            var parameters = new ConnectionEditorParameters { Connection = connection };
            // The editor gets the row's own Connection object; the item fields below are copied
            // back from it once the editor reports an edit.
            var result = UIService.ShowConnectionEditor(parameters) as ConnectionEditorResult;

            if (result == null)
            {
                return;
            }

            if (!result.Edited)
            {
                return;
            }

            // Update model
            item.Group = connection.Group;
            item.Name = connection.Name;
            // For web connections the Host column shows the data entry's URL instead of the host.
            item.Host = (connection.ConnectionType == ConnectionType.Web ? connection.DataEntry.Url : connection.Host);
            item.ExistList = ImportExportService.ExistList(connection.Host, connection.Host);
            item.Tag = connection;
            // Rewrites every column of the row and keeps its current checked state.
            storeImports.SetValues(iter, item.Name, connection.ConnectionTypeName, item.Host,
                connection.Group, item.ExistList, connection.ImportSource,
                (bool)model.GetValue(iter, MODEL_COLUMN_SELECTED), item);
        }

        private void OnSelectAll(object sender, EventArgs args)
        {
            storeImports.Foreach((model, path, iter) =>
            {
                // Shared handler: rows are checked only when butSelectAll sent the event, and any
                // other sender unchecks every row.
                model.SetValue(iter, MODEL_COLUMN_SELECTED, sender == butSelectAll);
                return false;
            });
        }

        private void OnSelectNew(object sender, EventArgs args)
        {
            storeImports.Foreach((model, path, iter) =>
            {
                // Checks rows with no existing-session text and unchecks all others, replacing any
                // earlier choice.
                model.SetValue(iter, MODEL_COLUMN_SELECTED, string.IsNullOrWhiteSpace((string)model.GetValue(iter, MODEL_COLUMN_EXISTINGSESSIONS)));
                return false;
            });
        }

        private void OnSelectItem(object sender, ToggledArgs args)
        {
            // args.Path is the string path from the toggle renderer; if it no longer resolves to a
            // row, the click is ignored.
            if (!storeImports.GetIterFromString(out var iter, args.Path))
            {
                return;
            }

            storeImports.SetValue(iter, MODEL_COLUMN_SELECTED, !(bool)storeImports.GetValue(iter, MODEL_COLUMN_SELECTED));
        }
    }
}
