namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: remote desktop manager document.</summary>
    public class RDDDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public RDDDocumentTypeDescriptor()
            : base("Remote Desktop Manager document", DocumentConnectionType.Embedded, "DocumentRDD", "rdd")
        {
        }

        public override string SubType => "RDD";
    }
}
