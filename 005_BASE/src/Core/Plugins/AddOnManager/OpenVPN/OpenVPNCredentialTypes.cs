namespace RemoteDesktopManager.AddOn
{
    /// <summary>What OpenVPN's management interface asks for (">PASSWORD:Need 'Auth'" or "'Private Key'").</summary>
    public enum OpenVPNCredentialTypes
    {
        UserNamePassword = 0,
        PrivateKeyPassphrase = 1,
    }
}
