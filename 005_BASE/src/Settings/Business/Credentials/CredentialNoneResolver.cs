namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The entry uses no credentials: the resolved user name, domain and password are empty.</summary>
    public class CredentialNoneResolver : CredentialResolver
    {
        public CredentialNoneResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            this.UserName = string.Empty;
            this.Domain = string.Empty;
            this.Password = string.Empty;
            return true;
        }
    }
}
