namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: image.</summary>
    public class ImageDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public ImageDocumentTypeDescriptor()
            : base("Image", DocumentConnectionType.Image, "DocumentImage", "png", "jpg", "jpeg", "gif", "bmp", "tif", "tiff", "svg")
        {
        }
    }
}
