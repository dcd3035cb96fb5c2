using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Password history of entries. The base reads the history kept inside the entry itself (its meta information),
    /// which is what local data sources store with the entry.
    /// </summary>
    public class PasswordHistorySubDataSource : SubDataSource
    {
        public virtual bool AllowClearHistory => true;

        public virtual bool ArePasswordAndEntryHistoriesLinked => false;

        public virtual bool IsRemote => false;

        public virtual void ClearPasswordHistory(Connection connection)
        {
            connection?.ClearPasswordHistory();
        }

        public virtual PasswordHistory[] Get(Connection connection)
        {
            return connection?.MetaInformation?.PasswordHistory ?? new PasswordHistory[0];
        }

        public virtual PasswordHistory[] GetForPasswordList(Connection connection, string passwordListItemId)
        {
            return Get(connection).Where(h => string.IsNullOrEmpty(passwordListItemId) || h.ItemID == passwordListItemId).ToArray();
        }
    }
}
