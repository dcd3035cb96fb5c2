using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The private (embedded) attachments of entries in the current data source: an entry's document or history kept as an attachment.</summary>
    public static class AttachmentManager
    {
        /// <summary>The sub type a private attachment is saved with ("Document", "History"; empty for none).</summary>
        public static string ToPrivateAttachmentTypeString(PrivateAttachmentType privateAttachmentType)
        {
            return privateAttachmentType == PrivateAttachmentType.None ? string.Empty : privateAttachmentType.ToString();
        }

        public static PrivateAttachmentType ToPrivateAttachmentType(string privateSubType)
        {
            return Enum.TryParse(privateSubType, true, out PrivateAttachmentType type) ? type : PrivateAttachmentType.None;
        }

        public static AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateAttachmentType)
        {
            return ConnectionService.DataSource?.Attachment?.GetEmbeddedAttachment(connectionID, privateAttachmentType);
        }

        public static AttachmentItem GetEmbeddedAttachment(string connectionID, string privateSubType)
        {
            return GetEmbeddedAttachment(connectionID, ToPrivateAttachmentType(privateSubType));
        }

        /// <summary>The bytes of the entry's private attachment of that kind; null when it has none.</summary>
        public static byte[] ExportToBytesEmbeddedAttachment(string connectionID, PrivateAttachmentType privateAttachmentType)
        {
            AttachmentItem item = GetEmbeddedAttachment(connectionID, privateAttachmentType);
            return item == null ? null : ConnectionService.DataSource.Attachment.GetDocument(item);
        }
    }
}
