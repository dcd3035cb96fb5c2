/*
 * Keeps the handbook pages of entries as rows of the Handbook table in the parent database data
 * source, replacing the do-nothing base with insert, update, delete and a read per connection.
 * Create and update first stamp the page object itself with the UTC time and the signed-in user
 * name, so the caller's object matches the row written. Every statement passes its values as
 * DatabaseParameter objects built by P rather than in the SQL text. A null argument makes a write
 * do nothing and a read return an empty array.
 */
using System;
using System.Data;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>Handbook pages kept in the data source's database (table Handbook).</summary>
    public class DatabaseHandbookSubDataSource : HandbookSubDataSource
    {
        public override bool IsSupported => true;

        public override bool SearchSupported => true;

        /// <summary>
        /// The as-cast gives null when the parent is not a database data source.
        /// </summary>
        protected DatabaseConnectionDataSource DatabaseSource => Parent as DatabaseConnectionDataSource;

        public override void CreateHandbookPage(ConnectionHandbookPage handbook)
        {
            if (handbook == null)
            {
                return;
            }

            // The time is taken once so that a new page gets equal creation and modification
            // dates.
            DateTime now = DateTime.UtcNow;
            // Falls back to the Windows account name when Parent, its Security or the logged user
            // name is null.
            string user = Parent?.Security?.CurrentLoggedUserName ?? Environment.UserName;
            handbook.CreationDate = now;
            handbook.ModifiedDate = now;
            handbook.CreationUsername = user;
            handbook.ModifiedUsername = user;
            // ID and ConnectionID are written as the page holds them, so the caller must set them
            // first. Default is stored as the integer 1 or 0.
            DatabaseSource.ExecuteNonQuery(
                "INSERT INTO Handbook (ID, ConnectionID, Name, Data, IsDefault, SortPriority, CreationDate, CreationUsername, ModifiedDate, ModifiedUsername) " +
                "VALUES (@ID, @ConnectionID, @Name, @Data, @IsDefault, @SortPriority, @CreationDate, @CreationUsername, @ModifiedDate, @ModifiedUsername)",
                P("@ID", handbook.ID),
                P("@ConnectionID", handbook.ConnectionID),
                P("@Name", handbook.Name),
                P("@Data", handbook.Data),
                P("@IsDefault", handbook.Default ? 1 : 0),
                P("@SortPriority", handbook.SortPriority),
                P("@CreationDate", now),
                P("@CreationUsername", user),
                P("@ModifiedDate", now),
                P("@ModifiedUsername", user));
        }

        public override void DeleteHandbookPage(ConnectionHandbookPage handbook)
        {
            if (handbook != null)
            {
                // Rows are matched by ID only; an ID with no row deletes nothing.
                DatabaseSource.ExecuteNonQuery("DELETE FROM Handbook WHERE ID = @ID", P("@ID", handbook.ID));
            }
        }

        public override ConnectionHandbookPage[] GetHandbookPages(Connection connection)
        {
            if (connection == null)
            {
                // A new empty array, so callers can enumerate without a null check.
                return new ConnectionHandbookPage[0];
            }

            // Rows are sorted by SortPriority and then by Name, so two pages with priority 0 come
            // out alphabetically. Null columns become an empty string, 0, false or
            // DateTime.MinValue. Dates go through SQLiteHelper.ConvertValue, and any non-zero
            // IsDefault reads as true. The connection's ID is passed in its string form, the same
            // way ConnectionID is read back.
            return DatabaseSource.ExecuteReader(
                "SELECT ID, ConnectionID, Name, Data, IsDefault, SortPriority, CreationDate, CreationUsername, ModifiedDate, ModifiedUsername FROM Handbook WHERE ConnectionID = @ConnectionID ORDER BY SortPriority, Name",
                r => new ConnectionHandbookPage
                {
                    ID = Convert.ToString(r.GetValue(0)),
                    ConnectionID = Convert.ToString(r.GetValue(1)),
                    Name = r.IsDBNull(2) ? string.Empty : Convert.ToString(r.GetValue(2)),
                    Data = r.IsDBNull(3) ? string.Empty : Convert.ToString(r.GetValue(3)),
                    Default = !r.IsDBNull(4) && Convert.ToInt32(r.GetValue(4)) != 0,
                    SortPriority = r.IsDBNull(5) ? 0 : Convert.ToInt32(r.GetValue(5)),
                    CreationDate = r.IsDBNull(6) ? DateTime.MinValue : SQLiteHelper.ConvertValue<DateTime>(r.GetValue(6)),
                    CreationUsername = r.IsDBNull(7) ? string.Empty : Convert.ToString(r.GetValue(7)),
                    ModifiedDate = r.IsDBNull(8) ? DateTime.MinValue : SQLiteHelper.ConvertValue<DateTime>(r.GetValue(8)),
                    ModifiedUsername = r.IsDBNull(9) ? string.Empty : Convert.ToString(r.GetValue(9)),
                },
                P("@ConnectionID", connection.ID.ToString())).ToArray();
        }

        public override void UpdateHandbookPage(ConnectionHandbookPage handbookPage)
        {
            if (handbookPage == null)
            {
                return;
            }

            // Only the modification fields are restamped. Creation fields and ConnectionID are
            // left out of the UPDATE, so a page keeps its owner and its creator.
            handbookPage.ModifiedDate = DateTime.UtcNow;
            handbookPage.ModifiedUsername = Parent?.Security?.CurrentLoggedUserName ?? Environment.UserName;
            DatabaseSource.ExecuteNonQuery(
                "UPDATE Handbook SET Name = @Name, Data = @Data, IsDefault = @IsDefault, SortPriority = @SortPriority, ModifiedDate = @ModifiedDate, ModifiedUsername = @ModifiedUsername WHERE ID = @ID",
                P("@Name", handbookPage.Name),
                P("@Data", handbookPage.Data),
                P("@IsDefault", handbookPage.Default ? 1 : 0),
                P("@SortPriority", handbookPage.SortPriority),
                P("@ModifiedDate", handbookPage.ModifiedDate),
                P("@ModifiedUsername", handbookPage.ModifiedUsername),
                P("@ID", handbookPage.ID));
        }

        /// <summary>
        /// Shortens the many parameter constructions above.
        /// </summary>
        private static IDbDataParameter P(string name, object value) => new DatabaseParameter(name, value);
    }
}
