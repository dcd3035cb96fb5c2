namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: e-mail.</summary>
    public class EmailDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public EmailDocumentTypeDescriptor()
            : base("E-mail", DocumentConnectionType.Other, "DocumentEmail", "eml", "msg")
        {
        }

        public override string SubType => "Email";
    }
}
