using System.Collections.Generic;
using Client.Views.Navigation;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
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
