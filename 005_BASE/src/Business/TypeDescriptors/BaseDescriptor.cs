/*
 * Base of type descriptors, giving a name, a name ID and small and large default icons. Each icon
 * is cached in a field. SetImages can fill that field directly; otherwise the getter builds the
 * icon lazily from the SVG name and the subclass's palette.
 */
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Name, icon and name id shared by all type descriptors. Icons come from the descriptor's SVG unless images were
    /// given explicitly.
    /// </summary>
    public abstract class BaseDescriptor
    {
        private Image defaultLargeImage;
        private Image defaultSmallImage;

        public virtual Image DefaultLargeImage
        {
            get
            {
                // Built once, on first read. It stays null while SvgName is empty, and a later
                // change of SvgName does not rebuild an image already cached.
                if (this.defaultLargeImage == null && !string.IsNullOrEmpty(this.SvgName))
                {
                    this.defaultLargeImage = Image.FromIImage(ImageResources.GetSvgLargeImage(this.SvgName, this.ImagePaletteType));
                }

                return this.defaultLargeImage;
            }
        }

        public virtual Image DefaultSmallImage
        {
            get
            {
                if (this.defaultSmallImage == null && !string.IsNullOrEmpty(this.SvgName))
                {
                    this.defaultSmallImage = Image.FromIImage(ImageResources.GetSvgSmallImage(this.SvgName, this.ImagePaletteType));
                }

                return this.defaultSmallImage;
            }
        }

        public abstract ImagePaletteType ImagePaletteType { get; }

        public string Name { get; protected set; }

        public abstract string NameID { get; }

        public string SvgName { get; protected set; }

        /// <summary>
        /// Images set here win over the SVG, because the getters only build an image while the
        /// field is null. Passing null lets the SVG fill that icon on its next read.
        /// </summary>
        protected void SetImages(Image smallImage, Image largeImage)
        {
            this.defaultSmallImage = smallImage;
            this.defaultLargeImage = largeImage;
        }
    }
}
