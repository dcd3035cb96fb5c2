/*
 * Read-only view over a Keeper SDK PasswordRecord that exposes its login, password, title and uid
 * as strings. Folder is a settable value kept only on this wrapper.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using KeeperSecurity.Sdk;

    public class KeeperRecord
    {
        #region Fields

        private readonly PasswordRecord passwordRecord;

        #endregion

        #region Constructors and Destructors

        public KeeperRecord(PasswordRecord passwordRecord)
        {
            this.passwordRecord = passwordRecord;
        }

        #endregion

        #region Public Properties

        public string Folder { get; set; }

        public string Login
        {
            // A null record makes every getter return an empty string instead of throwing. Folder
            // does not depend on the record at all.
            get { return this.passwordRecord == null ? string.Empty : this.passwordRecord.Login; }
        }

        public string Password
        {
            get { return this.passwordRecord == null ? string.Empty : this.passwordRecord.Password; }
        }

        public string Title
        {
            get { return this.passwordRecord == null ? string.Empty : this.passwordRecord.Title; }
        }

        public string Uid
        {
            get { return this.passwordRecord == null ? string.Empty : this.passwordRecord.Uid; }
        }

        #endregion
    }
}
