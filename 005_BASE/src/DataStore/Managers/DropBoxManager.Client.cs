using Dropbox.Api;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class DropBoxManager
    {
        /// <summary>A Dropbox API client signed in with the user's access token.</summary>
        public static DropboxClient GetDropBoxClient(string userToken)
        {
            return new DropboxClient(userToken);
        }
    }
}
