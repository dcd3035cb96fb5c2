using System.Globalization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The account used to sign in to an AuthAnvil Password Server.</summary>
    public class AuthAnvilPasswordServerCredential
    {
        /// <summary>From an entry's settings, where the organization id is a number.</summary>
        public AuthAnvilPasswordServerCredential(int organizationID, string userName, string password, AuthAnvilPasswordServerListMode listMode, string privateVaultKey)
            : this(organizationID.ToString(CultureInfo.InvariantCulture), userName, password, listMode, privateVaultKey)
        {
        }

        /// <summary>From the user's settings, where the organization id is kept as text.</summary>
        public AuthAnvilPasswordServerCredential(string organizationID, string userName, string password, AuthAnvilPasswordServerListMode listMode, string privateVaultKey)
        {
            this.OrganizationID = organizationID;
            this.UserName = userName;
            this.Password = password;
            this.ListMode = listMode;
            this.PrivateVaultKey = privateVaultKey;
        }

        public AuthAnvilPasswordServerListMode ListMode { get; set; }

        public string OrganizationID { get; set; }

        public string Password { get; set; }

        public string PrivateVaultKey { get; set; }

        public string UserName { get; set; }
    }
}
