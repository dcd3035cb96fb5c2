/*
 * Serves attachments of Hub-hosted entries by mapping each operation onto
 * DaldevelHubDataSourceManager. Each call is keyed by the owning data source's ID, the vault GUID
 * parsed from the entry's RepositoryID, the entry ID and the attachment ID. When only an
 * attachment is given, the entry is looked up through ConnectionManager to learn its vault.
 * Private attachments come back in the same server list as ordinary ones and are told apart by
 * IsPrivate and a PrivateSubType string, so each list-based read fetches the whole list and
 * filters it locally. Most Hub ApiExceptions are caught in each method and passed to the parent
 * data source, after which the method returns an empty or null result, or nothing.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.Utils;

    public class HubAttachmentSubDataSource : AttachmentSubDataSource
    {
        #region Override AttachmentSubDataSource
        public override bool IsAttachmentHistorySupported => false;

        public override bool IsPrivateAttachmentSupported => true;

        public override bool IsSupported => true;

        public override bool IsUpdateSupported => true;

        /// <summary>
        /// The vault comes from the attachment's entry, found by ConnectionID, so that entry has to
        /// be known to ConnectionManager.
        /// </summary>
        public override void DeleteAttachment(AttachmentItem attachmentItem)
        {
            Guid dataSourceID          = this.Parent.ID;
            Guid hubDataSourceRepoID   = Guid.Parse(this.GetConnectionFromID(attachmentItem.ConnectionID).RepositoryID);
          
            try
            {
                DaldevelHubDataSourceManager.DeleteAttachment(dataSourceID, hubDataSourceRepoID,attachmentItem.ConnectionID ,attachmentItem.ID);
            }
            catch (Hub.Clients.ApiException e)
            {
                this.HandleApiException(e);
            }
        }

        /// <summary>
        /// Lists every attachment of the entry, private ones included, and deletes them one call at
        /// a time; an ApiException on any call ends the loop, so the attachments after it stay on
        /// the server.
        /// </summary>
        public override void DeleteAttachments(Connection connection, object transaction)
        {
            Guid dataSourceID          = this.Parent.ID;
            Guid hubDataSourceRepoID   = Guid.Parse(connection.RepositoryID);

            try
            {
                SortableBindingList<AttachmentItem> attachmentsFromConnection = DaldevelHubDataSourceManager.GetAttachments(dataSourceID, hubDataSourceRepoID ,connection.ID).ToSortableBindingList();

                attachmentsFromConnection.ForEach(attachmentToDelete =>
                {
                    DaldevelHubDataSourceManager.DeleteAttachment(dataSourceID, hubDataSourceRepoID, connection.ID, attachmentToDelete.ID);
                });
            }
            catch (Hub.Clients.ApiException e)
            {
                this.HandleApiException(e);
            }
        }

        /// <summary>
        /// Private attachments are reached through GetPrivateAttachments or GetEmbeddedAttachment
        /// instead of this list.
        /// </summary>
        public override SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
        {
            Guid dataSourceID        = this.Parent.ID;
            Guid hubDataSourceRepoID = Guid.Parse(connection.RepositoryID);

            try
            {
                return new SortableBindingList<AttachmentItem>(DaldevelHubDataSourceManager.GetAttachments(dataSourceID, hubDataSourceRepoID, connection.ID)
                                                                                              .Where(a => !a.IsPrivate)
                                                                                              .ToList()); //hide private attachments for the general attachments list
            }
            catch (Hub.Clients.ApiException e)
            {
                this.HandleApiException(e);
                return new SortableBindingList<AttachmentItem>();
            }
        }

        /// <summary>
        /// A 404 yields an empty array without involving the parent, while any other ApiException
        /// yields null after the parent has handled it, so callers can tell a missing file from a
        /// failed call.
        /// </summary>
        public override byte[] GetDocument(AttachmentItem attachmentItem)
        {
            Guid dataSourceID        = this.Parent.ID;
            Guid hubDataSourceRepoID = Guid.Parse(this.GetConnectionFromID(attachmentItem.ConnectionID).RepositoryID);

            try
            {
                return DaldevelHubDataSourceManager.GetAttachmentContent(dataSourceID, hubDataSourceRepoID, attachmentItem.ConnectionID, attachmentItem.ID);
            }
            catch (Hub.Clients.ApiException e)
            {
                if (e.StatusCode == 404) //not found
                {
                    return new byte[0];
                }

                this.HandleApiException(e);
                return null;
            }
        }

        /// <summary>
        /// Returns null when the entry is unknown or on an API error, otherwise the first private
        /// attachment whose PrivateSubType matches.
        /// </summary>
        public override AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            Guid dataSourceID        = this.Parent.ID;
            Guid parsedConnectionID  = Guid.Parse(connectionID);
            Connection connection    = this.GetConnectionFromID(parsedConnectionID);

            if (connection == null) { return null; }

            Guid hubDataSourceRepoID = Guid.Parse(connection.RepositoryID);
            // The enum name becomes the text to match, e.g. History gives "History"; None is
            // mapped to an empty string so it matches private attachments stored without a
            // subtype.
            string privateSubTypeAsString = Enum.GetName(typeof(PrivateAttachmentType), privateSubType);
            privateSubTypeAsString = privateSubType == PrivateAttachmentType.None ? string.Empty : privateSubTypeAsString;

            try
            {
                return DaldevelHubDataSourceManager.GetAttachments(dataSourceID, hubDataSourceRepoID, parsedConnectionID)
                                                      .FirstOrDefault(attachment => attachment.IsPrivate && attachment.PrivateSubType.Equals(privateSubTypeAsString));
            }
            catch (Hub.Clients.ApiException e)
            {
                this.HandleApiException(e);
                return null;
            }
        }

        /// <summary>
        /// Takes the last History private attachment in the order the manager returns them, or null
        /// when there is none.
        /// </summary>
        public override AttachmentItem GetLastPrivateAttachment(Connection connection, string privateSubType)
        {
            return GetPrivateAttachments(connection, PrivateAttachmentType.History).LastOrDefault();
        }

        /// <summary>
        /// Matches on the exact enum name, e.g. PrivateAttachmentType.History keeps only private
        /// items whose PrivateSubType is "History".
        /// </summary>
        public override SortableBindingList<AttachmentItem> GetPrivateAttachments(Connection connection, PrivateAttachmentType privateSubType)
        {
            Guid dataSourceID        = this.Parent.ID;
            Guid hubDataSourceRepoID = Guid.Parse(connection.RepositoryID);
            string privateSubTypeAsString = Enum.GetName(typeof(PrivateAttachmentType), privateSubType);

            try
            {
                return new SortableBindingList<AttachmentItem>(DaldevelHubDataSourceManager.GetAttachments(dataSourceID, hubDataSourceRepoID, connection.ID)
                                                                        .Where(a => a.IsPrivate && a.PrivateSubType.Equals(privateSubTypeAsString))
                                                                        .ToList());
            }
            catch (Hub.Clients.ApiException e)
            {
                this.HandleApiException(e);
                return new SortableBindingList<AttachmentItem>();
            }
        }

        /// <summary>
        /// Delegates to the three-argument overload with the item's own file name and null content.
        /// </summary>
        public override void SaveAttachment(AttachmentItem attachmentItem)
        {
            this.SaveAttachment(attachmentItem, attachmentItem.Filename, null as byte[]);
        }

        public override void SaveAttachment(AttachmentItem attachmentItem, string fileName, byte[] data)
        {
            Guid dataSourceID          = this.Parent.ID;
            Connection connection      = this.GetConnectionFromID(attachmentItem.ConnectionID);
            // If the entry cannot be found or has no RepositoryID, the current data source's
            // RepositoryID is used as the vault instead.
            Guid hubDataSourceRepoID   = Guid.Parse(string.IsNullOrEmpty(connection?.RepositoryID) ? DataSourceManager.GetCurrentDataSource().RepositoryID : connection.RepositoryID);
            AttachmentItem hubAttachment = attachmentItem;

            try
            {
                DaldevelHubDataSourceManager.SaveAttachment(dataSourceID, hubDataSourceRepoID, attachmentItem.ConnectionID, attachmentItem.ID, hubAttachment, fileName, data);
            }
            catch (Hub.Clients.ApiException e)
            {
                this.HandleApiException(e);
            }
        }

        /// <summary>
        /// The content always comes from reading the file at attachmentPath in full, and is then
        /// stored through SaveAttachment.
        /// </summary>
        public override void UpdateAttachment(AttachmentItem attachmentItem, string filename, byte[] nullableBytes, string attachmentPath)
        {

            byte[] fileBytes = FileUtils.ReadAllBytes(attachmentPath);
            this.SaveAttachment(attachmentItem, filename, fileBytes);
        }
        #endregion

        /// <summary>
        /// Returns whatever ConnectionManager finds for the ID; GetEmbeddedAttachment and
        /// SaveAttachment both cope with a null result.
        /// </summary>
        private Connection GetConnectionFromID(Guid connectionID)
        {
            return ConnectionManager.FindConnection(connectionID);
        }

        /// <summary>
        /// Forwards to the parent only when it implements IHubApiExceptionHandler, as
        /// HubConnectionDataSource does; otherwise the exception goes no further.
        /// </summary>
        private void HandleApiException(Hub.Clients.ApiException e)
        {
            IHubApiExceptionHandler hubApiExceptionHandler = this.Parent as IHubApiExceptionHandler;

            hubApiExceptionHandler?.HandleApiException(e);
        }
    }
}
