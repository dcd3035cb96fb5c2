/*
 * Exposes the DropBox API key, the app secret and the path adjustment, each read from the static
 * DropBoxManager.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Managers;

    public class DropBoxService : IDropBoxService
    {
        public string ApiKey => DropBoxManager.ApiKey;

        public string AppSecret => DropBoxManager.AppSecret;

        public string ServiceName => "DropBoxService";

        public string FixupPath(string path)
        {
            return DropBoxManager.FixupPath(path);
        }
    }
}
