/*
 * Adapts a remote Hub Personal vault to the program's connection-log interface, covering version
 * history, deleted entries and restoring them. Each public member forwards to
 * DaldevelHubPersonalDataSourceManager, keyed by the owning data source's ID. Results come back as
 * manager entries that are turned into Connection objects. Those are then flattened into
 * ConnectionHistoryEntity rows by one shared mapper, which fills in the user, date, serialized
 * data and history type. Whether the log is offered at all depends on a flag set from outside.
 */
using Daldevel.HubPersonal.Clients;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalLogSubDataSource : LogSubDataSource
    {
        /// <summary>
        /// Marked XmlIgnore, so XmlSerializer never writes or reads it. After deserialization it
        /// holds false until set again, and IsSupported depends on it.
        /// </summary>
        [XmlIgnore]
        public bool DataSourceAllowConnectionLogs { get; set; }

        public override bool IsCustomResurrectSupported => true;

        public override bool IsDeleteLogSupported => true;

        /// <summary>
        /// The log feature is reported as available only while the connection-log flag above is
        /// true.
        /// </summary>
        public override bool IsSupported => DataSourceAllowConnectionLogs;

        public override bool IsVersionHistoryDeleteSupported => true;

        public override bool IsVersionHistorySupported => true;

        protected HubPersonalConnectionDataSource DataSource => Parent as HubPersonalConnectionDataSource;

        /// <summary>
        /// Forwards the date cutoff to the manager's entry-history deletion and passes its boolean
        /// result straight back to the caller.
        /// </summary>
        public override bool DeleteEntryHistory(DateTime date)
        {
            return DaldevelHubPersonalDataSourceManager.DeleteEntryHistoryBefore(DataSource.ID, date);
        }

        public override void DeleteHistory(Guid connectionID)
        {
            DaldevelHubPersonalDataSourceManager.DeleteEntry(DataSource.ID, connectionID);
        }

        /// <summary>
        /// This date overload calls a different manager method than DeleteEntryHistory above: the
        /// one that clears deleted entries before the date.
        /// </summary>
        public override bool DeleteHistory(DateTime date)
        {
            return DaldevelHubPersonalDataSourceManager.ClearDeletedEntriesBefore(DataSource.ID, date);
        }

        public override void DeleteHistory()
        {
            // Removes every entry of this data source through the manager, not just its log rows.
            DaldevelHubPersonalDataSourceManager.DeleteAllEntries(DataSource.ID);
        }

        /// <summary>
        /// The manager receives only the connection ID and historyUuid to identify the version;
        /// historyID is not forwarded.
        /// </summary>
        public override void DeleteHistory(Guid connectionID, int historyID, Guid historyUuid)
        {
            DaldevelHubPersonalDataSourceManager.DeleteEntryHistory(DataSource.ID, connectionID, historyUuid);
        }

        /// <summary>
        /// Every history version from the manager goes through
        /// ConvertEntryHistoryToConnectionHistoryEntity, so each row gets its Uuid and an "u"/"i"
        /// type.
        /// </summary>
        public override ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            return DaldevelHubPersonalDataSourceManager.GetConnectionHistory(DataSource.ID, connectionID)
                .Select(ConvertEntryHistoryToConnectionHistoryEntity)
                .ToArray();
        }

        public override string GetHistoryData(Guid connectionID, int historyID, Guid historyUuid)
        {
            // Fetches one version by its Uuid, rebuilds a Connection from its Data and returns
            // that connection serialized to a string.
            var entryHistory = DaldevelHubPersonalDataSourceManager.GetConnectionHistory(DataSource.ID, connectionID, historyUuid);

            return SerializationManager.SaveObjectToString(DaldevelHubPersonalDataSourceManager.ConvertEntryToConnection(DataSource.ID, entryHistory.Data));
        }

        public override ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            // Deleted entries take the plain entry mapper, and then the entry's own Id, timestamp
            // and a fixed "d" type are laid over the shared values.
            return DaldevelHubPersonalDataSourceManager.GetDeletedEntries(DataSource.ID)
                .Select(entry =>
                {
                    var connectionHistory = ConvertEntryToConnectionHistoryEntity(entry);
                    connectionHistory.Uuid = entry.Id;
                    // Because the timestamp is read through LocalDateTime, ModifiedDate is shown
                    // in the machine's local time.
                    connectionHistory.ModifiedDate = entry.Timestamp.LocalDateTime;
                    connectionHistory.HistoryType = "d";
                    return connectionHistory;
                })
                .ToArray();
        }

        public override int ResurrectEntries(
            ConnectionHistoryEntity[] connectionHistoryEntities)
        {
            return DaldevelHubPersonalDataSourceManager.ResurrectEntries(DataSource.ID,
                connectionHistoryEntities);
        }

        /// <summary>
        /// Shared mapper used by all three conversion paths. It copies identity and descriptive
        /// fields and stores the whole connection serialized into Data.
        /// </summary>
        private ConnectionHistoryEntity ConvertConnectionToHistoryEntity(Connection connection)
        {
            var he = new ConnectionHistoryEntity();
            he.ConnectionID = connection.ID;
            he.ConnectionType = (int)connection.ConnectionType;
            he.ConnectionSubType = connection.ConnectionSubType;
            he.GroupName = connection.Group;
            he.Name = connection.Name;
            he.CreationDate = connection.CreationDateTime;
            he.Description = connection.Description;
            // When UpdatedBy is null or empty, the creator counts as the last modifier. Both
            // user-name fields follow the same rule.
            he.ModifiedUsername = string.IsNullOrEmpty(connection.UpdatedBy) ? connection.CreatedBy : connection.UpdatedBy;
            he.ModifiedLoggedUserName = string.IsNullOrEmpty(connection.UpdatedBy) ? connection.CreatedBy : connection.UpdatedBy;
            he.Data = SerializationManager.SaveObjectToString(connection);

            // An UpdateDateTime of null or DateTime.MinValue counts as never updated, so
            // CreationDateTime is used instead. If both are null, ModifiedDate keeps its default
            // value.
            if (connection.UpdateDateTime == null || connection.UpdateDateTime == DateTime.MinValue)
            {
                if (connection.CreationDateTime != null)
                    he.ModifiedDate = (DateTime)connection.CreationDateTime;
            }
            else
                he.ModifiedDate = (DateTime)connection.UpdateDateTime;

            return he;
        }

        private ConnectionHistoryEntity ConvertEntryHistoryToConnectionHistoryEntity(EntryHistory entryHistory)
        {
            var connection = DaldevelHubPersonalDataSourceManager.ConvertEntryToConnection(DataSource.ID, entryHistory.Data);
            var he = ConvertConnectionToHistoryEntity(connection);
            he.Uuid = entryHistory.Id;
            he.HistoryType = GetHistoryType(connection);
            return he;
        }

        private ConnectionHistoryEntity ConvertEntryToConnectionHistoryEntity(Entry entry)
        {
            var connection = DaldevelHubPersonalDataSourceManager.ConvertEntryToConnection(DataSource.ID, entry);
            return ConvertConnectionToHistoryEntity(connection);
        }

        private string GetHistoryType(Connection connection)
        {
            // Returns "u" only when a real update time exists and it differs from the creation
            // time. For example, an update time equal to the creation time, or one of MinValue,
            // gives "i".
            if (connection.UpdateDateTime != DateTime.MinValue && connection.UpdateDateTime != null && connection.UpdateDateTime != connection.CreationDateTime)
            {
                return "u";
            }

            return "i";
        }
    }
}
