/*
 * Reports every optional log feature as supported on SQL Server and, when log queries are built,
 * adds a repository filter condition with its two parameters.
 */
using System.Collections.Generic;
using System.Data;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class SQLServerLogSubDataSource : DatabaseLogSubDataSource
    {
        public override bool IsAdministrationLogSupported => true;

        public override bool IsSessionRecordingSupported => true;

        public override bool IsSupported => true;

        public override bool IsTicketNumberSupported => true;

        public override bool IsVersionHistoryDeleteSupported => true;

        public override bool IsVersionHistorySupported => true;

        protected SQLServerConnectionDataSource DataSource => this.Parent as SQLServerConnectionDataSource;

        protected override void AddCustomWhereFilters(LogServerFilter filter, List<string> conditions, List<IDbDataParameter> dbDataParameters)
        {
            // The filter is skipped only in RDMS mode with an empty RepositoryID, so all
            // repositories are returned then.
            if (!this.DataSource.IsRDMSMode || !string.IsNullOrEmpty(filter.RepositoryID))
            {
                // Rows with a null RepositoryID count as the default repository.
                conditions.Add("ISNULL(RepositoryID, @DefaultRepositoryID) = @RepositoryID");
                dbDataParameters.Add(this.DataSource.CreateParameter("@DefaultRepositoryID", ConnectionDefinitionManager.DefaultRepositoryID));
                // A blank or whitespace-only RepositoryID falls back to the default. For example,
                // outside RDMS mode with no ID, only default-repository rows match.
                object value = SubDataSource.ToDBGuid(string.IsNullOrWhiteSpace(filter.RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID.ToString() : filter.RepositoryID);
                dbDataParameters.Add(this.DataSource.CreateParameter("@RepositoryID", value));
            }
        }
    }
}
