using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// The interface of the Certificate service.
    /// </summary>
    public interface ICertificateService : IService
    {
        /// <summary>
        /// Decrypts the data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="certificate">The certificate.</param>
        /// <returns>
        /// The decrypted data.
        /// </returns>
        byte[] DecryptData(byte[] data, X509Certificate2 certificate);

        /// <summary>
        /// Finds the certificate.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns>The Certificate.</returns>
        X509Certificate2 FindCertificate(CertificateSecurityProviderConfiguration configuration);

        /// <summary>
        /// Determines whether the specified certificate is validate.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns>True if the specified certificate is validate, else false.</returns>
        bool IsValidateCertificate(CertificateSecurityProviderConfiguration configuration);
    }
}
