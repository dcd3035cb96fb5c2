using System;
using System.Xml.Serialization;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>A vault (repository) of a data source.</summary>
    [Serializable]
    public partial class RepositoryEntity : ICloneable
    {
        public DateTime? CreationDate { get; set; }

        public string Description { get; set; }

        public Guid ID { get; set; }

        /// <summary>The id as text, lower case, as data source settings keep it.</summary>
        [XmlIgnore]
        public string IDString => this.ID.ToString().ToLowerInvariant();

        [XmlIgnore]
        public Image LargeImage => Image.FromIImage(ImageResources.RibbonRepositoryLarge);

        public DateTime? ModifiedDate { get; set; }

        public string Name { get; set; }

        public RepositorySettingsEntity RepositorySettings { get; set; } = new RepositorySettingsEntity();

        [XmlIgnore]
        public Image SmallImage => Image.FromIImage(ImageResources.RibbonRepositorySmall);

        /// <summary>The data source's own object for the vault, when it has one.</summary>
        [XmlIgnore]
        public object Tag { get; set; }

        public object Clone()
        {
            var clone = (RepositoryEntity)this.MemberwiseClone();
            clone.RepositorySettings = this.RepositorySettings?.Clone();
            return clone;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>Settings of a vault: its master password (as a hash).</summary>
    [Serializable]
    public class RepositorySettingsEntity
    {
        public byte[] MasterPasswordHash { get; set; } = new byte[0];

        public RepositorySettingsEntity Clone()
        {
            return new RepositorySettingsEntity { MasterPasswordHash = (byte[])this.MasterPasswordHash?.Clone() };
        }
    }
}
