namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>An API token of Password Manager Pro, kept in the user's settings, with the account it was made for.</summary>
    public class PMProToken
    {
        public string Token { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;

        public string Workstation { get; set; } = string.Empty;

        public override string ToString()
        {
            return string.IsNullOrEmpty(this.Workstation) ? this.UserName : this.UserName + " (" + this.Workstation + ")";
        }
    }
}
