namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDropBoxService : IService
    {
        string ApiKey { get; }

        string AppSecret { get; }

        /// <summary>A path as Dropbox wants it: '/'-separated, starting with '/'.</summary>
        string FixupPath(string path);
    }
}
