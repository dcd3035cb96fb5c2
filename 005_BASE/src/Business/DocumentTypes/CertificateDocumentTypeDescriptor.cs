namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: certificate.</summary>
    public class CertificateDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public CertificateDocumentTypeDescriptor()
            : base("Certificate", DocumentConnectionType.Certificate, "Certificates", "cer", "crt", "pem", "pfx", "p12", "der")
        {
        }
    }
}
