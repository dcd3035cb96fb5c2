/*
 * Lets the user edit a list of folder paths in a dialog. The caller's list is shown in a list
 * store. Add opens a folder chooser and remove deletes the selected rows. Save clears and refills
 * the very list object that was passed in, so the caller sees the result without a copy, while
 * Cancel leaves that list as it was.
 */
using System;
using System.Collections.Generic;
using ApplicationManager = Daldevel.RemoteDesktopManager.Managers.ApplicationManager;
using ImageResources = Daldevel.RemoteDesktopManager.Managers.ImageResources;
using LocalizationManager = Daldevel.RemoteDesktopManager.Managers.LocalizationManager;
using Client.Helpers;
using Gdk;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Windows
{
    public class FolderSelectionWindow : BaseModalDialog
    {
        [Builder.Object]
        private Button btnAdd;

        [Builder.Object]
        private Button btnRemove;

        [Builder.Object]
        private Button btnOk;

        [Builder.Object]
        private Button btnCancel;

        [Builder.Object]
        private Gtk.Image imgAdd;

        [Builder.Object]
        private Gtk.Image imgRemove;

        [Builder.Object]
        private TreeView tvPathsList;

        public FolderSelectionWindow(List<String> folderList) : this(folderList, BuilderHelper.CreateBuilder("Windows." + nameof(FolderSelectionWindow))){}

        private FolderSelectionWindow(List<String> folderList, Builder builder) : base(builder.GetObject("FolderSelectionWindow").Handle)
        {
			
            builder.Autoconnect(this);
            this.Translate();

            // This is the same instance the caller passed, not a copy, and Save writes into it.
            this.FolderList = folderList;

            this.AddFromList(folderList, this.tvPathsList.Model as ListStore);

            this.imgAdd.Pixbuf = ImageResources.RibbonAddSmall;
            this.imgRemove.Pixbuf = ImageResources.RibbonDeleteSmall;
        }
        
        public List<string> FolderList { get; }

        public void AddPath(object sender, EventArgs args)
        {
            FileChooserDialog chooser = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.SelectFolder,
                UIResources.lblCancel, ResponseType.Cancel,
                UIResources.lblOpen, ResponseType.Ok);

            // The chooser opens in the user's profile folder. Only an Ok answer with a non-blank
            // path adds a row, and the same path can be added more than once.
            chooser.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            ResponseType response = (ResponseType)chooser.Run();
            if (response == ResponseType.Ok && !string.IsNullOrWhiteSpace(chooser.Filename))
            {
                (this.tvPathsList.Model as ListStore)
                    ?.AppendValues(chooser.Filename);
            }

            // The chooser is destroyed whether or not a folder was chosen.
            chooser.Destroy();
        }

        public void RemovePath(object sender, EventArgs args)
        {
            ListStore store = this.tvPathsList.Model as ListStore;

            if (store == null)
            {
                return;
            }

            TreeIter iter = new TreeIter();
            var rows = this.tvPathsList.Selection.GetSelectedRows();

            // Walks the selected paths from last to first, so removing a row doesn't shift the
            // paths of rows still waiting to be removed. With rows 1 and 3 selected, row 3 goes
            // first and row 1 keeps its path.
            for (int i = rows.Length; i > 0; i--)
            {
                store.GetIter(out iter, rows[i - 1]);
                store.Remove(ref iter);
            }
        }

        public void Cancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            Hide();
        }

        public void Save(object sender, EventArgs args)
        {
            // Because the list is cleared first, it ends up holding exactly the non-empty rows in
            // the store, in display order.
            this.FolderList.Clear();

            this.tvPathsList.Model.Foreach((model, path, iter) =>
            {
                string folder = (string)model.GetValue(iter, 0);

                if (!string.IsNullOrEmpty(folder))
                {
                    this.FolderList.Add(folder);
                }

                // Returning false tells Foreach to keep going, so every row is visited, and empty
                // entries are skipped.
                return false;
            });

            this.Respond(ResponseType.Apply);
            Hide();

        }

        private void AddFromList(List<string> list, ListStore store)
        {
            // Without a ListStore model, no paths are shown.
            if (store == null)
            {
                return;
            }

            foreach (string item in list)
            {
                store.AppendValues(item);
            }
        }
    }
}
