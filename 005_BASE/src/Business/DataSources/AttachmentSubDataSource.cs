/*
 * Base of a data source's attachment part. Every capability flag is false, reads give empty lists
 * or null, and writes do nothing, so a data source without attachment storage can still hand this
 * object to callers. Only the file-path overload of SaveAttachment has logic: it turns a path into
 * bytes and then calls the overload that takes data.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Attachments (files kept with an entry). The base keeps none: a data source that stores them overrides it.
    /// </summary>
    public class AttachmentSubDataSource : SubDataSource
    {
        public virtual bool IsAttachmentHistorySupported => false;

        public virtual bool IsPrivateAttachmentSupported => false;

        public virtual bool IsSupported => false;

        public virtual bool IsUpdateSupported => false;

        public virtual void DeleteAttachment(AttachmentItem attachmentItem)
        {
        }

        public virtual void DeleteAttachments(Connection connection, object transaction)
        {
        }

        /// <summary>
        /// A new empty list on each call, never null, so callers can bind or iterate it without a
        /// check.
        /// </summary>
        public virtual SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
        {
            return new SortableBindingList<AttachmentItem>();
        }

        public virtual byte[] GetDocument(AttachmentItem attachmentItem)
        {
            return null;
        }

        public virtual AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {
            return null;
        }

        public virtual AttachmentItem GetLastPrivateAttachment(Connection connection, string privateSubType)
        {
            return null;
        }

        public virtual SortableBindingList<AttachmentItem> GetPrivateAttachments(Connection connection, PrivateAttachmentType privateSubType)
        {
            return new SortableBindingList<AttachmentItem>();
        }

        public virtual void SaveAttachment(AttachmentItem attachmentItem)
        {
        }

        public virtual void SaveAttachment(AttachmentItem attachmentItem, string fileName)
        {
            // A null or empty path means no bytes, so the three-argument overload gets null data.
            // Otherwise the whole file is read, and a missing file makes File.ReadAllBytes throw
            // before anything is saved.
            byte[] data = string.IsNullOrEmpty(fileName) ? null : System.IO.File.ReadAllBytes(fileName);
            // A name the item already has is kept; only a blank one is filled from the path, so
            // C:\docs\report.pdf gives report.pdf.
            if (string.IsNullOrEmpty(attachmentItem.Filename) && !string.IsNullOrEmpty(fileName))
            {
                attachmentItem.Filename = System.IO.Path.GetFileName(fileName);
            }

            SaveAttachment(attachmentItem, fileName, data);
        }

        public virtual void SaveAttachment(AttachmentItem attachmentItem, string fileName, byte[] data)
        {
        }

        public virtual void UpdateAttachment(AttachmentItem attachmentItem, string filename, byte[] nullableBytes, string attachmentPath)
        {
        }
    }
}
