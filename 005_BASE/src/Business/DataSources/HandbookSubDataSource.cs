/*
 * Base handbook storage that keeps nothing: its flags say unsupported, reads return new empty
 * arrays and writes do nothing. Subclasses override only what their store handles.
 */
using Daldevel.RemoteDesktopManager.Business.Connections;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Handbook pages (documentation kept with an entry). The base keeps none.
    /// </summary>
    public class HandbookSubDataSource : SubDataSource
    {
        /// <summary>
        /// Callers can test this before offering handbook features; the database sub data source
        /// overrides it to true.
        /// </summary>
        public virtual bool IsSupported => false;

        public virtual bool SearchSupported => false;

        public virtual void CreateHandbookPage(ConnectionHandbookPage handbook)
        {
        }

        public virtual void DeleteHandbookPage(ConnectionHandbookPage handbook)
        {
        }

        public virtual void DeleteHandbookPageHistory(ConnectionHandbookPageHistory handbookPageHistory)
        {
        }

        public virtual ConnectionHandbookPage[] GetHandbookPages(Connection connection)
        {
            return new ConnectionHandbookPage[0];
        }

        public virtual ConnectionHandbookPageHistory[] GetHandbookPagesHistory(Connection connection)
        {
            return new ConnectionHandbookPageHistory[0];
        }

        public virtual void UpdateHandbookPage(ConnectionHandbookPage handbookPage)
        {
        }
    }
}
