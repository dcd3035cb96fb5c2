/*
 * A modal dialog that asks for a new favorite folder name under the current custom folder. OK is
 * refused with a validation message while a folder with that combined path already exists;
 * otherwise the dialog responds Ok and the caller reads Folder.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Windows
{
    public class NewFavoriteFolderWindow : BaseModalDialog
    {
        /// <summary>
        /// The caller reads this entry through Folder once the dialog has answered Ok.
        /// </summary>
        [Builder.Object] private readonly Entry txtFolderName;

        private readonly string currentCustomFolder;

        public NewFavoriteFolderWindow(string currentCustomFolder)
            : this(currentCustomFolder, BuilderHelper.CreateBuilder("Windows.NewFavoriteFolderWindow"))
        {
        }

        private NewFavoriteFolderWindow(string currentCustomFolder, Builder builder) : base(builder.GetObject("FavoriteWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.currentCustomFolder = currentCustomFolder;
        }

        public string Folder => txtFolderName.Text;

        private void OnOk(object sender, System.EventArgs args)
        {
            // The path checked is currentCustomFolder passed through EnsureTraillingSlash, with
            // the typed name appended; on a match the dialog stays open.
            if (FavoriteManager.FolderExists(currentCustomFolder.EnsureTraillingSlash() + Folder))
            {
                UIManager.ShowValidationMessage(MsgResources.FavoriteFolderNameAlreadyExists);
                return;
            }
            Respond(ResponseType.Ok);
        }

        private void OnCancel(object sender, System.EventArgs args)
        {
            Respond(ResponseType.Cancel);
        }
    }
}
