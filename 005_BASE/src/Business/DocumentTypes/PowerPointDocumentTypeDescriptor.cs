namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: powerpoint presentation.</summary>
    public class PowerPointDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public PowerPointDocumentTypeDescriptor()
            : base("PowerPoint presentation", DocumentConnectionType.PowerPoint, "DocumentPowerPoint", "pptx", "ppt", "odp")
        {
        }
    }
}
