/*
 * Describes a security group by id, name, description and dates. The icon is built anew on each
 * read and skipped by XML serialization, Clone returns a shallow copy, and ToString gives the name
 * for display.
 */
using System;
using System.Xml.Serialization;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>A security group of a data source.</summary>
    [Serializable]
    public class GroupInfoEntity : ICloneable
    {
        public DateTime? CreationDate { get; set; }

        public string Description { get; set; }

        public Guid ID { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public string Name { get; set; }

        [XmlIgnore]
        public Image SmallImage => Image.FromIImage(ImageResources.GetSvgSmallImage(SvgNames.Group, ImagePaletteType.Group));

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
