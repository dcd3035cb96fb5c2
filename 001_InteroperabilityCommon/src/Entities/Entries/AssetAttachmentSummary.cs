/*
 * Serializable list form of an attachment, with the same ID, name, extension, size and audit
 * fields as AssetAttachment but no description, media type or password.
 */
using System;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Common.Attributes;
using System.ComponentModel;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [Serializable]
    [AngularModelGenerator(Includes = new[] { AssetSerializationMode.List })]
    public class AssetAttachmentSummary
    {
        // Only these two string properties exist, and both start empty to match their
        // DefaultValue("").
        public AssetAttachmentSummary()
        {
            Extension = string.Empty;
            Name = string.Empty;
        }

        public AssetUserID CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        [DefaultValue("")]
        public string Extension { get; set; }

        public Guid ID { get; set; }

        public AssetUserID ModifiedBy { get; set; }

        public DateTime ModifiedDate { get; set; }

        [DefaultValue("")]
        public string Name { get; set; }

        public int Size { get; set; }
    }
}
