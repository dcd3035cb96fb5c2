namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: visio drawing.</summary>
    public class VisioDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public VisioDocumentTypeDescriptor()
            : base("Visio drawing", DocumentConnectionType.Other, "DocumentVisio", "vsdx", "vsd")
        {
        }

        public override string SubType => "Visio";
    }
}
