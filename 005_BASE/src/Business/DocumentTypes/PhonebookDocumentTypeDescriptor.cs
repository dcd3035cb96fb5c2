namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: phone book.</summary>
    public class PhonebookDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public PhonebookDocumentTypeDescriptor()
            : base("Phone book", DocumentConnectionType.Phonebook, "DocumentPhonebook", "rdp", "rdg", "rtsz", "vcf")
        {
        }
    }
}
