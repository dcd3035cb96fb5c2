using System.Security.Cryptography.X509Certificates;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Where the certificate of the certificate security provider is found.</summary>
    public class CertificateSecurityProviderConfiguration
    {
        public string Thumbprint { get; set; } = string.Empty;

        public StoreName StoreName { get; set; } = StoreName.My;

        public StoreLocation StoreLocation { get; set; } = StoreLocation.CurrentUser;
    }
}
