/*
 * Modal dialog that collects files to import and where to put them. OnAdd opens a multi-select
 * file chooser filtered by extension and appends each chosen path to a one-column list store.
 * OnRemove deletes the selected row, and OnSelectionChange enables the remove button only while a
 * row is selected. FilesList returns the paths in list order. The caller sets CurrentFolder, and
 * SelectedFolder returns it only when the in-folder radio is active, otherwise an empty string
 * meaning the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using Client.Helpers;

namespace Client.Windows
{
    public class SelectImportFileWindow : BaseModalDialog
    {
        [Builder.Object] private readonly RadioButton radImportInRoot;
        [Builder.Object] private readonly RadioButton radImportInFolder;
        [Builder.Object] private readonly Label lblFolderName;
        [Builder.Object] private readonly Button butRemove;
        [Builder.Object] private readonly TreeView treeImports;
        [Builder.Object] private readonly ListStore storeImports;

        public SelectImportFileWindow() : this(BuilderHelper.CreateBuilder("Windows.SelectImportFileWindow"))
        {
            
        }

        private SelectImportFileWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Starts empty so the folder label shows nothing until CurrentFolder is set.
            this.lblFolderName.Text = String.Empty;
        }

        public string[] FilesList
        {
            get
            {
                var files = new List<string>();

                storeImports.Foreach((model, path, iter) =>
                {
                    files.Add((String)model.GetValue(iter, 0));
                    return false;
                });

                return files.ToArray();
            }
        }

        public string CurrentFolder
        {
            get => this.lblFolderName.Text;
            set
            {
                this.lblFolderName.Text = value;
                // The in-folder choice can only be picked when there is a folder name to import
                // into.
                this.radImportInFolder.Sensitive = !String.IsNullOrEmpty(value);
            }
        }

        public string SelectedFolder
        {
            get
            {
                if (this.radImportInFolder.Active)
                {
                    return CurrentFolder;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Extensions without the dot, so "xml" becomes the pattern *.xml; left null, OnAdd fills
        /// it from the application descriptor on first use.
        /// </summary>
        public string[] ImportFilter { get; set; }

        private void OnAdd(object sender, EventArgs args)
        {
            if (this.ImportFilter == null)
            {
                this.ImportFilter = ApplicationManager.Descriptor.ImportFilter;
            }

            var dialog = new FileChooserDialog("", UIManager.GetCurrentModalWindow(), FileChooserAction.Open,
                UIResources.lblCancel, ResponseType.Cancel,
                UIResources.lblOpen, ResponseType.Accept)
            {
                Filter = new FileFilter(),
                SelectMultiple = true
            };

            // The chooser always opens in the user's home folder.
            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            Array.ForEach(this.ImportFilter, (ext) => { dialog.Filter.AddPattern("*." + ext); });

            // Destroy runs in finally, so the chooser is released on cancel, on accept or when an
            // exception escapes.
            try
            {
                if (dialog.Run() != (int)ResponseType.Accept)
                {
                    return;
                }

                // Paths are appended as returned, with no check against rows already in the list.
                dialog.Filenames.ForEach((filename) => { storeImports.AppendValues(filename); });
            }
            finally
            {
                dialog.Destroy();
            }
        }

        private void OnRemove(object sender, EventArgs args)
        {
            if (!treeImports.Selection.GetSelected(out var iter))
            {
                return;
            }

            this.storeImports.Remove(ref iter);
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            this.butRemove.Sensitive = treeImports.Selection.GetSelected(out _);
        }
    }
}
