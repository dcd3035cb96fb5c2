namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The account used to sign in to an AuthAnvil Password Server.</summary>
    public class AuthAnvilPasswordServerCredential
    {
        public AuthAnvilPasswordServerCredential(int organizationID, string userName, string password, AuthAnvilPasswordServerListMode listMode, string privateVaultKey)
        {
            this.OrganizationID = organizationID;
            this.UserName = userName;
            this.Password = password;
            this.ListMode = listMode;
            this.PrivateVaultKey = privateVaultKey;
        }

        public AuthAnvilPasswordServerListMode ListMode { get; set; }

        public int OrganizationID { get; set; }

        public string Password { get; set; }

        public string PrivateVaultKey { get; set; }

        public string UserName { get; set; }
    }
}
