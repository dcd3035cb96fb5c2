namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The credentials of a data entry of kind Credential (its user name, domain and password).</summary>
    public class DataEntryCredentialResolver : CredentialResolver
    {
        public DataEntryCredentialResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection)
        {
        }

        /// <param name="credConnection">Not used (null from callers).</param>
        /// <param name="owner">The data entry whose credentials are wanted.</param>
        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var entry = owner ?? credConnection;
            if (entry?.DataEntry == null)
            {
                return false;
            }

            if (!this.ResolveDataEntry(entry))
            {
                return false;
            }

            this.SetAsForeignPassword(entry);
            return true;
        }
    }
}
