/*
 * Serves attachments for connections in a Hub Personal data source. Each call goes to
 * DaldevelHubPersonalDataSourceManager, keyed by the parent data source's ID. Attachments fall
 * into two groups: public ones, listed by GetAttachments, and private ones, matched by the text
 * name of a PrivateAttachmentType. Before an item is saved, PrepareAttachmentItemToSave fills in
 * its file name, size and user fields.
 */
using Daldevel.RemoteDesktopManager.Managers;
using System.IO;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalAttachmentSubDataSource : AttachmentSubDataSource
    {
        public override bool IsAttachmentHistorySupported => false;
        public override bool IsPrivateAttachmentSupported => true;
        public override bool IsSupported => true;

        protected HubPersonalConnectionDataSource DataSource => Parent as HubPersonalConnectionDataSource;

        public override void DeleteAttachment(AttachmentItem attachmentItem)
        {
            DaldevelHubPersonalDataSourceManager.DeleteAttachment(DataSource.ID, attachmentItem.ConnectionID, attachmentItem.ID);
        }

        public override SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
        {
            // Private attachments are filtered out here. They are reached only through the two
            // private-type methods below.
            return DaldevelHubPersonalDataSourceManager.GetConnectionAttachments(DataSource.ID, connection, false).Where(att => !att.IsPrivate).ToSortableBindingList();
        }

        public override byte[] GetDocument(AttachmentItem attachmentItem)
        {
            return DaldevelHubPersonalDataSourceManager.DownLoadAttachment(DataSource.ID, attachmentItem.ID);
        }

        public override AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            var privateSubTypeAsString = System.Enum.GetName(typeof(PrivateAttachmentType), privateSubType);
            // PrivateAttachmentType.None is matched against an empty PrivateSubType rather than
            // against the enum's name.
            privateSubTypeAsString = privateSubType == PrivateAttachmentType.None ? string.Empty : privateSubTypeAsString;

            // Guid.Parse throws a FormatException when connectionID is not a valid GUID. When no
            // private attachment matches, the result is null.
            return DaldevelHubPersonalDataSourceManager.GetConnectionAttachments(DataSource.ID, System.Guid.Parse(connectionID), false).
                FirstOrDefault(attachment => attachment.IsPrivate && attachment.PrivateSubType.Equals(privateSubTypeAsString));
        }
        public override SortableBindingList<AttachmentItem> GetPrivateAttachments(Connection connection, PrivateAttachmentType privateSubType)
        {
            // The enum name is compared as-is here, with no special case for None.
            var privateSubTypeAsString = System.Enum.GetName(typeof(PrivateAttachmentType), privateSubType);

            return new SortableBindingList<AttachmentItem>(DaldevelHubPersonalDataSourceManager.GetConnectionAttachments(DataSource.ID, connection, false).Where(a => a.IsPrivate && a.PrivateSubType.Equals(privateSubTypeAsString)).ToList());
        }
        public override void SaveAttachment(AttachmentItem attachmentItem)
        {
            // This overload skips preparation and passes no data, so the item's fields are sent as
            // they stand.
            DaldevelHubPersonalDataSourceManager.SaveAttachment(DataSource.ID, attachmentItem, null);
        }
        public override void SaveAttachment(AttachmentItem attachmentItem, string fileName, byte[] data)
        {
            var attachmentToSave = PrepareAttachmentItemToSave(attachmentItem, fileName, data);
            DaldevelHubPersonalDataSourceManager.SaveAttachment(DataSource.ID, attachmentToSave, data);
        }
        public override void UpdateAttachment(AttachmentItem attachmentItem, string filename, byte[] nullableBytes, string attachmentPath)
        {
            // The bytes are read from attachmentPath. The three-argument SaveAttachment then
            // prepares the item again with setName true, so Filename ends up as the file-name part
            // of filename.
            var data = Utils.FileUtils.ReadAllBytes(attachmentPath);
            var attach = PrepareAttachmentItemToSave(attachmentItem, filename, data, false);
            
            SaveAttachment(attach, filename, data);
        }
        /// <summary>
        /// Changes the given item in place and returns it. Size always comes from data.Length.
        /// CreatedBy is set only when empty, while both modified-user fields are overwritten with
        /// the data source's UserName each time.
        /// </summary>
        private AttachmentItem PrepareAttachmentItemToSave(AttachmentItem attachmentItem, string fileName, byte[] data, bool setName = true)
        {
            if (setName)
            {
                // Path.GetFileName drops any directory part, for example "C:\docs\a.pdf" becomes
                // "a.pdf".
                attachmentItem.Filename = Path.GetFileName(fileName);
            }

            attachmentItem.Size = data.Length;

            if (string.IsNullOrEmpty(attachmentItem.CreatedBy))
            {
                attachmentItem.CreatedBy = DataSource.UserName;
            }

            attachmentItem.ModifiedUsername = DataSource.UserName;
            attachmentItem.ModifiedLoggedUsername = DataSource.UserName;

            return attachmentItem;
        }
    }
}
