namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// WebDAV settings of an entry: <see cref="Connection.WebDav"/> (its private key).
    /// </summary>
    public class WebDavConnection : BasePrivateKeySettings
    {
    }
}
