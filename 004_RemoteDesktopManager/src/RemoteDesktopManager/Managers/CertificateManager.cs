/*
 * Wraps X509 certificate-store lookups with a cache of hits, plus helpers for checking a private
 * key, mapping key-size values to bit counts, exporting to PFX and validating distinguished names.
 * FindCertificate is the one lookup path: IsCertificateHasPrivateKey and IsValidateCertificate
 * both go through it, so they share the cache.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CertificateManager
    {
        #region Variables (Private)

        /// <summary>
        /// Maps "location\name\thumbprint" to a found certificate; only successful lookups are
        /// stored, so a thumbprint that is missing is searched again on each call.
        /// </summary>
        private static readonly Hashtable certificateCache = new Hashtable();

        #endregion

        #region Methods (Public)

        public static X509Certificate2 FindCertificate(string thumbprint, StoreName storeName, StoreLocation storeLocation)
        {
            // The lock serializes both cache access and store searches across threads.
            lock (certificateCache)
            {
                // For example, CurrentUser, My and thumbprint "AB12" give the key
                // "CurrentUser\My\AB12".
                string cacheKey = storeLocation + "\\" + storeName + "\\" + thumbprint;
                if (certificateCache.ContainsKey(cacheKey))
                    return certificateCache[cacheKey] as X509Certificate2;

                X509Store store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadOnly);
                // validOnly is false, so expired or untrusted certificates with a matching
                // thumbprint are returned too; the first match is used.
                X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                store.Close();

                if (certificates.Count > 0)
                {
                    certificateCache[cacheKey] = certificates[0];
                    return certificates[0];
                }

                return null;
            }

        }

        /// <summary>
        /// Searches only the current user's personal store.
        /// </summary>
        public static bool IsCertificateHasPrivateKey(string thumbprint)
        {
            if (string.IsNullOrEmpty(thumbprint) || string.IsNullOrEmpty(thumbprint))
                return false;

            X509Certificate2 certificate = FindCertificate(thumbprint, StoreName.My, StoreLocation.CurrentUser);

            return certificate != null && certificate.HasPrivateKey;
        }

        /// <summary>
        /// True whenever the given store holds a certificate with that thumbprint, whatever its
        /// validity.
        /// </summary>
        public static bool IsValidateCertificate(string thumbprint, StoreName storeName, StoreLocation storeLocation)
        {
            if (string.IsNullOrEmpty(thumbprint) || string.IsNullOrEmpty(thumbprint))
                return false;

            return FindCertificate(thumbprint, storeName, storeLocation) != null;
        }

        /// <summary>
        /// Every value not listed, including Bit4096 and any unrecognised value, maps to 4096.
        /// </summary>
        public static int KeySizeToInt(CertificateKeySize value)
        {
            switch (value)
            {
                case CertificateKeySize.Bit384:
                    return 384;
                case CertificateKeySize.Bit512:
                    return 512;
                case CertificateKeySize.Bit1024:
                    return 1024;
                case CertificateKeySize.Bit2048:
                    return 2048;
                case CertificateKeySize.Bit8192:
                    return 8192;
                case CertificateKeySize.Bit16384:
                    return 16384;
                default:
                    return 4096;
            }
        }


        public static void SaveToPfx(X509Certificate2 certificate, string fileName, string password)
        {
            if (String.IsNullOrEmpty(fileName) || certificate == null)
                return;

            // An empty password becomes null, so the PFX is exported with no password rather than
            // an empty one.
            if (password == String.Empty)
                password = null;

            // File.Create overwrites an existing file at that path.
            using (Stream writer = File.Create(fileName))
            {
                byte[] bytes = certificate.Export(X509ContentType.Pfx, password);
                writer.Write(bytes, 0, bytes.Length);
                writer.Close();
            }
        }

        /// <summary>
        /// Constructing X500DistinguishedName throws CryptographicException on a malformed name;
        /// that message is shown to the user and false is returned, while other exception types
        /// propagate.
        /// </summary>
        public static bool ValidateDN(string distinguishedName)
        {
            try
            {
                X500DistinguishedName dn = new X500DistinguishedName(distinguishedName);
                return true;
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                UIService.ShowValidationMessage(ex.Message);
            }

            return false;
        }
        #endregion
    }
}
