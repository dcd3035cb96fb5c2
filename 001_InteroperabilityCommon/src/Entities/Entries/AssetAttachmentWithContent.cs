/*
 * Serializable attachment that carries its content as Base64 text, built either empty or from an
 * AssetAttachment's metadata. CloneForSerialization produces a reduced copy holding only
 * description, name and password, plus the ID unless immutable properties are to be ignored.
 */
using System;
using Newtonsoft.Json;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Common.Attributes;
using System.ComponentModel;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [Serializable]
    [AngularModelGenerator(Includes = new[] { AssetSerializationMode.List })]
    public class AssetAttachmentWithContent : ICloneableForSerialization
    {
        // A fresh instance has every string empty, including ContentBase64, and HasContentOnly
        // stays false.
        public AssetAttachmentWithContent()
        {
            Description = string.Empty;
            Filename = string.Empty;
            MediaType = string.Empty;
            Name = string.Empty;
            Password = string.Empty;

            ContentBase64 = string.Empty;
        }

        // Copies description, ID, name and password from the attachment; Filename and MediaType
        // are set empty rather than copied.
        public AssetAttachmentWithContent(AssetAttachment attachment)
        {
            // Do not init ContentBase64, this object is used for the "HasContentOnly" mode
            
            Description = attachment.Description;
            Filename = string.Empty;
            ID = attachment.ID;
            MediaType = string.Empty;
            Name = attachment.Name;
            Password = attachment.Password;
        }

        public string ContentBase64 { get; set; }

        [DefaultValue("")]
        public string Description { get; set; }

        public string Filename { get; set; }

        // JsonIgnore keeps this flag out of Newtonsoft.Json output, so it does not survive a
        // serialize round trip.
        [JsonIgnore]
        public bool HasContentOnly { get; set; }

        public Guid ID { get; set; }

        public string MediaType { get; set; }

        [DefaultValue("")]
        public string Name { get; set; }

        [DefaultValue("")]
        public string Password { get; set; }

        public AssetAttachmentWithContent CloneForSerialization(bool ignoreImmutableProperties)
        {
            // Content, filename and media type are not copied, so the clone holds the
            // constructor's empty strings for them.
            AssetAttachmentWithContent clone = new AssetAttachmentWithContent
            {
                Description = this.Description,
                Name = this.Name,
                Password = this.Password
            };

            if (!ignoreImmutableProperties)
            {
                clone.ID = this.ID;
            }

            return clone;
        }

        // This explicit interface form delegates to the typed method, so callers holding
        // ICloneableForSerialization get the same clone as an object.
        object ICloneableForSerialization.CloneForSerialization(bool ignoreImmutableProperties)
        {
            return this.CloneForSerialization(ignoreImmutableProperties);
        }
    }
}
