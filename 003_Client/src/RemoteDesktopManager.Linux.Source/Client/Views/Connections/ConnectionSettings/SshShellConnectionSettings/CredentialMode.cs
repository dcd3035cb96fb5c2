namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>Where the SSH gateway's credentials come from: saved with the entry, or a credential entry of the vault.</summary>
    public enum CredentialMode
    {
        SAVE_WITH_CONNECTION = 0,
        USE_CREDENTIAL_REPOSITORY = 1,
    }
}
