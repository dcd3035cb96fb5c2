namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer
{
    /// <summary>What the user types to sign in to Secret Server: the account, and the password or RADIUS answer.</summary>
    public class SecretServerCredential
    {
        public SecretServerCredential(string organization, string domain, string username, string password, string radiusPassword)
        {
            this.Organization = organization ?? string.Empty;
            this.Domain = domain ?? string.Empty;
            this.Username = username ?? string.Empty;
            this.Password = password ?? string.Empty;
            this.RadiusPassword = radiusPassword ?? string.Empty;
        }

        public string Domain { get; }

        public string Organization { get; }

        public string Password { get; }

        public string RadiusPassword { get; }

        public string Username { get; }
    }
}
