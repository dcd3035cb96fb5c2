using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    // Metadata of a file attached to an entry (the content is stored apart). Saved as JSON by the Hub data sources.
    [Serializable]
    public class AttachmentItem
    {
        public Guid ID { get; set; } = Guid.NewGuid();

        public Guid ConnectionID { get; set; }

        public string Title { get; set; } = string.Empty;

        public string Filename { get; set; } = string.Empty;

        public long Size { get; set; }

        // Password protecting the attachment (kept encrypted by the data source).
        public string Password { get; set; } = string.Empty;

        // Private attachments hold data of the entry itself (embedded document, history) and are not listed.
        public bool IsPrivate { get; set; }

        // Name of the PrivateAttachmentType for private attachments, empty otherwise.
        public string PrivateSubType { get; set; } = string.Empty;

        public string CreatedBy { get; set; } = string.Empty;

        public string ModifiedUsername { get; set; } = string.Empty;

        public string ModifiedLoggedUsername { get; set; } = string.Empty;

        public override string ToString()
        {
            return string.IsNullOrEmpty(this.Title) ? this.Filename : this.Title;
        }
    }
}
