using System;
using System.Data;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Attachments kept in the data source's database (table Attachment: the file's bytes with its description).
    /// Private attachments (the private document of an entry, its history) are rows with IsPrivate set.
    /// </summary>
    public class DatabaseAttachmentSubDataSource : AttachmentSubDataSource
    {
        /// <summary>
        /// The Data column is left out so that listings do not load file bytes. GetDocument reads
        /// them one item at a time.
        /// </summary>
        private const string Columns = "ID, ConnectionID, Title, Filename, Size, IsPrivate, PrivateSubType, CreatedBy, ModifiedUsername, ModifiedLoggedUsername";

        public override bool IsPrivateAttachmentSupported => true;

        public override bool IsSupported => true;

        public override bool IsUpdateSupported => true;

        /// <summary>
        /// Null when the parent is not a DatabaseConnectionDataSource. Every member below
        /// dereferences it.
        /// </summary>
        protected DatabaseConnectionDataSource DatabaseSource => Parent as DatabaseConnectionDataSource;

        public override void DeleteAttachment(AttachmentItem attachmentItem)
        {
            if (attachmentItem != null)
            {
                DatabaseSource.ExecuteNonQuery("DELETE FROM Attachment WHERE ID = @ID", P("@ID", attachmentItem.ID.ToString()));
            }
        }

        /// <summary>
        /// Removes every attachment of the entry, public and private.
        /// </summary>
        public override void DeleteAttachments(Connection connection, object transaction)
        {
            if (connection != null)
            {
                DatabaseSource.ExecuteNonQuery("DELETE FROM Attachment WHERE ConnectionID = @ConnectionID", P("@ConnectionID", connection.ID.ToString()));
            }
        }

        public override SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
        {
            // Only public attachments are returned. With a null connection the parameter is null,
            // and "= NULL" matches no row in SQL, so the list is empty.
            return Read("ConnectionID = @ConnectionID AND IsPrivate = 0", P("@ConnectionID", connection?.ID.ToString()));
        }

        public override byte[] GetDocument(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null)
            {
                return null;
            }

            return DatabaseSource.ExecuteScalar<byte[]>("SELECT Data FROM Attachment WHERE ID = @ID", P("@ID", attachmentItem.ID.ToString()));
        }

        public override AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            // PrivateAttachmentType.None is written as an empty string, which is also what the
            // saves store for a null PrivateSubType.
            return Read("ConnectionID = @ConnectionID AND IsPrivate = 1 AND PrivateSubType = @PrivateSubType",
                P("@ConnectionID", connectionID), P("@PrivateSubType", SubTypeName(privateSubType))).FirstOrDefault();
        }

        public override AttachmentItem GetLastPrivateAttachment(Connection connection, string privateSubType)
        {
            // Read orders by CreationDate, so the last row is the newest.
            return Read("ConnectionID = @ConnectionID AND IsPrivate = 1 AND PrivateSubType = @PrivateSubType",
                P("@ConnectionID", connection?.ID.ToString()), P("@PrivateSubType", privateSubType ?? string.Empty)).LastOrDefault();
        }

        public override SortableBindingList<AttachmentItem> GetPrivateAttachments(Connection connection, PrivateAttachmentType privateSubType)
        {
            return Read("ConnectionID = @ConnectionID AND IsPrivate = 1 AND PrivateSubType = @PrivateSubType",
                P("@ConnectionID", connection?.ID.ToString()), P("@PrivateSubType", SubTypeName(privateSubType)));
        }

        /// <summary>
        /// Updates metadata only. Data, Size, CreatedBy and CreationDate keep their stored values,
        /// and a missing row is not created.
        /// </summary>
        public override void SaveAttachment(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null)
            {
                return;
            }

            DatabaseSource.ExecuteNonQuery(
                "UPDATE Attachment SET Title = @Title, Filename = @Filename, IsPrivate = @IsPrivate, PrivateSubType = @PrivateSubType, ModifiedUsername = @ModifiedUsername, " +
                "ModifiedLoggedUsername = @ModifiedLoggedUsername, ModifiedDate = @ModifiedDate WHERE ID = @ID",
                P("@Title", attachmentItem.Title),
                P("@Filename", attachmentItem.Filename),
                P("@IsPrivate", attachmentItem.IsPrivate ? 1 : 0),
                P("@PrivateSubType", attachmentItem.PrivateSubType ?? string.Empty),
                P("@ModifiedUsername", CurrentUserName),
                P("@ModifiedLoggedUsername", Environment.UserName),
                P("@ModifiedDate", DateTime.UtcNow),
                P("@ID", attachmentItem.ID.ToString()));
        }

        public override void SaveAttachment(AttachmentItem attachmentItem, string fileName, byte[] data)
        {
            if (attachmentItem == null)
            {
                return;
            }

            // A filename already set is kept. Only the file part of the given path is stored.
            if (string.IsNullOrEmpty(attachmentItem.Filename) && !string.IsNullOrEmpty(fileName))
            {
                attachmentItem.Filename = Path.GetFileName(fileName);
            }

            // Null content is stored as an empty array, with Size 0.
            data = data ?? new byte[0];
            attachmentItem.Size = data.Length;
            // CreatedBy is set once and kept on later saves.
            attachmentItem.CreatedBy = string.IsNullOrEmpty(attachmentItem.CreatedBy) ? CurrentUserName : attachmentItem.CreatedBy;
            // Decides between update and insert by whether a row with this ID exists. A null or
            // DBNull result means insert.
            object existing = DatabaseSource.ExecuteScalar<object>("SELECT ID FROM Attachment WHERE ID = @ID", P("@ID", attachmentItem.ID.ToString()));
            // The update also sets CreationDate to now, which moves the row to the end of the
            // CreationDate order used by Read.
            DatabaseSource.ExecuteNonQuery(existing != null && !(existing is DBNull)
                ? "UPDATE Attachment SET ConnectionID = @ConnectionID, Title = @Title, Filename = @Filename, Size = @Size, Data = @Data, IsPrivate = @IsPrivate, " +
                  "PrivateSubType = @PrivateSubType, CreatedBy = @CreatedBy, ModifiedUsername = @ModifiedUsername, ModifiedLoggedUsername = @ModifiedLoggedUsername, " +
                  "CreationDate = @CreationDate, ModifiedDate = @ModifiedDate WHERE ID = @ID"
                : "INSERT INTO Attachment (ID, ConnectionID, Title, Filename, Size, Data, IsPrivate, PrivateSubType, CreatedBy, ModifiedUsername, ModifiedLoggedUsername, CreationDate, ModifiedDate) " +
                  "VALUES (@ID, @ConnectionID, @Title, @Filename, @Size, @Data, @IsPrivate, @PrivateSubType, @CreatedBy, @ModifiedUsername, @ModifiedLoggedUsername, @CreationDate, @ModifiedDate)",
                P("@ID", attachmentItem.ID.ToString()),
                P("@ConnectionID", attachmentItem.ConnectionID.ToString()),
                P("@Title", attachmentItem.Title),
                P("@Filename", attachmentItem.Filename),
                P("@Size", (long)data.Length),
                P("@Data", data),
                P("@IsPrivate", attachmentItem.IsPrivate ? 1 : 0),
                P("@PrivateSubType", attachmentItem.PrivateSubType ?? string.Empty),
                P("@CreatedBy", attachmentItem.CreatedBy),
                P("@ModifiedUsername", CurrentUserName),
                P("@ModifiedLoggedUsername", Environment.UserName),
                P("@CreationDate", DateTime.UtcNow),
                P("@ModifiedDate", DateTime.UtcNow));
        }

        public override void UpdateAttachment(AttachmentItem attachmentItem, string filename, byte[] nullableBytes, string attachmentPath)
        {
            if (attachmentItem == null)
            {
                return;
            }

            // Bytes passed in take precedence over the file at attachmentPath. A path to a missing
            // file gives no bytes.
            byte[] data = nullableBytes ?? (!string.IsNullOrEmpty(attachmentPath) && File.Exists(attachmentPath) ? File.ReadAllBytes(attachmentPath) : null);
            if (!string.IsNullOrEmpty(filename))
            {
                attachmentItem.Filename = Path.GetFileName(filename);
            }

            // With no bytes, only the metadata is written and the stored content stays as it is.
            if (data == null)
            {
                SaveAttachment(attachmentItem);
                return;
            }

            SaveAttachment(attachmentItem, filename, data);
        }

        /// <summary>
        /// The data source's logged user, or the operating system account when there is none.
        /// </summary>
        private string CurrentUserName => Parent?.Security?.CurrentLoggedUserName ?? Environment.UserName;

        private static IDbDataParameter P(string name, object value) => new DatabaseParameter(name, value);

        /// <summary>
        /// None is stored as an empty string; every other value is stored by its enum name.
        /// </summary>
        private static string SubTypeName(PrivateAttachmentType type) => type == PrivateAttachmentType.None ? string.Empty : type.ToString();

        /// <summary>
        /// The condition is spliced into the SQL. Callers pass only fixed text, and values go
        /// through parameters.
        /// </summary>
        private SortableBindingList<AttachmentItem> Read(string condition, params IDbDataParameter[] parameters)
        {
            var list = new SortableBindingList<AttachmentItem>();
            // Oldest first. NULL columns are read as empty strings, 0 or false.
            foreach (AttachmentItem item in DatabaseSource.ExecuteReader(
                "SELECT " + Columns + " FROM Attachment WHERE " + condition + " ORDER BY CreationDate",
                r => new AttachmentItem
                {
                    ID = DatabaseConnectionDataSource.ReadGuid(r, 0),
                    ConnectionID = DatabaseConnectionDataSource.ReadGuid(r, 1),
                    Title = r.IsDBNull(2) ? string.Empty : Convert.ToString(r.GetValue(2)),
                    Filename = r.IsDBNull(3) ? string.Empty : Convert.ToString(r.GetValue(3)),
                    Size = r.IsDBNull(4) ? 0 : Convert.ToInt64(r.GetValue(4)),
                    IsPrivate = !r.IsDBNull(5) && Convert.ToInt32(r.GetValue(5)) != 0,
                    PrivateSubType = r.IsDBNull(6) ? string.Empty : Convert.ToString(r.GetValue(6)),
                    CreatedBy = r.IsDBNull(7) ? string.Empty : Convert.ToString(r.GetValue(7)),
                    ModifiedUsername = r.IsDBNull(8) ? string.Empty : Convert.ToString(r.GetValue(8)),
                    ModifiedLoggedUsername = r.IsDBNull(9) ? string.Empty : Convert.ToString(r.GetValue(9)),
                },
                parameters))
            {
                list.Add(item);
            }

            return list;
        }
    }
}
