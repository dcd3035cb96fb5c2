
/*
 * MySQL log sub-data-source that reports each overridden log capability as supported and exposes
 * its parent as a MySQL connection data source.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class MySQLLogSubDataSource : DatabaseLogSubDataSource
    {
        public override bool IsAdministrationLogSupported { get { return true; } }
        public override bool IsSessionRecordingSupported { get { return true; } }
        public override bool IsSupported { get { return true; } }
        public override bool IsTicketNumberSupported { get { return true; } }
        public override bool IsVersionHistoryDeleteSupported { get { return true; } }
        public override bool IsVersionHistorySupported { get { return true; } }

        /// <summary>
        /// The as-cast yields null when Parent is not a MySQLConnectionDataSource, so callers see
        /// null rather than an exception.
        /// </summary>
        protected MySQLConnectionDataSource DataSource { get { return Parent as MySQLConnectionDataSource; } }

        public MySQLLogSubDataSource()
        {
        }
    }
}
