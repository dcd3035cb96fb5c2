/*
 * Holds attachment metadata as a serializable model: name, extension, media type, description,
 * password, size, ID, and created/modified audit data. It has no behavior beyond its empty-string
 * defaults.
 */
using System;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Common.Attributes;
using System.ComponentModel;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [Serializable]
    [AngularModelGenerator]
    public class AssetAttachment
    {
        /// <summary>
        /// Sets all five string properties to empty so none start null, matching their
        /// DefaultValue("") attributes; ID and the dates keep their type defaults.
        /// </summary>
        public AssetAttachment()
        {
            Description = string.Empty;
            Extension = string.Empty;
            MediaType = string.Empty;
            Password = string.Empty;
            Name = string.Empty;
        }

        public AssetUserID CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        [DefaultValue("")]
        public string Description { get; set; }

        [DefaultValue("")]
        public string Extension { get; set; }

        public Guid ID { get; set; }

        [DefaultValue("")]
        public string MediaType { get; set; }

        public AssetUserID ModifiedBy { get; set; }

        public DateTime ModifiedDate { get; set; }

        [DefaultValue("")]
        public string Name { get; set; }

        [DefaultValue("")]
        public string Password { get; set; }

        public int Size { get; set; }
    }
}
