namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: onenote notebook.</summary>
    public class OneNoteDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public OneNoteDocumentTypeDescriptor()
            : base("OneNote notebook", DocumentConnectionType.Other, "DocumentOneNote", "one", "onetoc2")
        {
        }

        public override string SubType => "OneNote";
    }
}
