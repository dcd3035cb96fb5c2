using System.Collections.Generic;
using Client.Views.Navigation;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Client
{
    [Collection("Program")]
    public class FavoriteFolderTests
    {
        // The Favorites view of the main window: a folder made with its New folder button is listed, and a folder made
        // while another is selected goes under it.
        [Fact]
        public void NewFavoriteFolderGoesUnderTheSelectedOne()
        {
            LayoutTests.Display.Ensure();
            LayoutTests.GtkInit.Ensure();
            var folders = new FavoriteCustomFolderManager();
            folders.AddFolder(string.Empty, "Team");

            var view = new NavigationFavoritesConnectionTreeView();
            view.LoadFavoriteConnections();
            Gtk.ITreeModel model = view.ConnectionTree.Model;
            view.ConnectionTree.Selection.SelectIter(Rows(model)["Team"]);
            folders.AddFolder(view.CurrentCustomFolder, "Sub");
            view.LoadFavoriteConnections();

            Dictionary<string, Gtk.TreeIter> rows = Rows(model);
            Assert.True(model.IterParent(out Gtk.TreeIter parent, rows["Team\\Sub"]));
            Assert.Equal("Team", (model.GetValue(parent, 2) as ICustomConnectionFolder)?.Name);
            view.Destroy();
        }

        // Add to favorites with favorite folders made asks for the folder: an entry goes to the folder picked in the
        // Select Favorite Folder window, another to the root (its Favorites row).
        [Fact]
        public void AddToFavoritesPutsTheEntryInThePickedFolderOrInTheRoot()
        {
            Connection[] entries = ProgramState.Add(new Connection { ConnectionType = ConnectionType.Putty, Name = "in folder" }, new Connection { ConnectionType = ConnectionType.Putty, Name = "in root" });
            new FavoriteCustomFolderManager().AddFolder(string.Empty, "Servers");
            string[] rows = { "Servers", UIResources.mnuFavorites };
            for (int i = 0; i < 2; i++)
                ProgramState.AnswerWindows(window => Pick(window as SelectFavoriteFolderWindow, rows[i]), () => ActionManager.AddToLocalFavorite(new VirtualConnectionSource(new[] { entries[i] })));

            FavoriteFolderContainer container = FavoriteManager.GetFolderContainer();
            Assert.Equal(new[] { entries[0].ID.ToString() }, container.Find("Servers").IDs);
            Assert.Contains(entries[1].ID.ToString(), container.Find(string.Empty).IDs);
        }

        // Selects the row named so and presses OK when it can be pressed, else Cancel.
        private static void Pick(SelectFavoriteFolderWindow window, string row)
        {
            if (window == null)
                return;

            var tree = ProgramState.Field<Gtk.TreeView>(window, "treeFolders");
            tree.ExpandAll();
            tree.Model.Foreach((model, path, iter) =>
            {
                if ((model.GetValue(iter, 1) as string) == row)
                    tree.Selection.SelectIter(iter);
                return false;
            });
            var ok = ProgramState.Field<Gtk.Button>(window, "butOk");
            if (ok.Sensitive)
                ok.Click();
            else
                window.Respond(Gtk.ResponseType.Cancel);
        }

        private static Dictionary<string, Gtk.TreeIter> Rows(Gtk.ITreeModel model)
        {
            var rows = new Dictionary<string, Gtk.TreeIter>();
            model.Foreach((m, path, iter) =>
            {
                if (m.GetValue(iter, 2) is ICustomConnectionFolder folder)
                    rows[folder.Name] = iter;
                return false;
            });
            return rows;
        }
    }
}
