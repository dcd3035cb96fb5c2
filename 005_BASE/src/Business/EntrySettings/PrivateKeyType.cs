namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where the private key of an SSH-like entry comes from.
    /// Shared by the credential settings of an entry and the per-protocol settings.
    /// </summary>
    public enum PrivateKeyType
    {
        NoPrivateKey = 0,
        PrivateKeyFile = 1,
        PrivateKeyData = 2,
        Connection = 3,
        PrivateConnection = 4,
        VaultAttachment = 5,
        VaultPrivateKeyRef = 6,
        DynamicPrivateKeyRef = 7,
        ActiveMessage = 8,
        Personal = 9,
        Global = 10,
        Local = 11,
        InlineKey = 12,
        Data = 13,
        InRemoteDesktopManager = 14,
        InRemoteDesktopManagerPrivate = 15,
        None = 16,
    }
}
