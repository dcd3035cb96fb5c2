/*
 * Holds the accounts returned by the classic v9 account search, each text field defaulting to
 * empty, and wraps them in a collection whose count follows the array.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>An account found by the classic (v9) PIM web services.</summary>
    public class CyberArkAccountV9
    {
        public string AccountID { get; set; } = string.Empty;

        public string Address { get; set; } = string.Empty;

        public string Domain { get; set; } = string.Empty;

        public string Username { get; set; } = string.Empty;
    }

    public class CyberArkAccountsV9
    {
        public CyberArkAccountsV9(CyberArkAccountV9[] accounts)
        {
            // A null array becomes an empty one, so AccountCount gives zero instead of throwing.
            this.Accounts = accounts ?? new CyberArkAccountV9[0];
        }

        public int AccountCount => this.Accounts.Length;

        public CyberArkAccountV9[] Accounts { get; }
    }
}
