using Daldevel.Licensing;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class RDMOManager
    {
        /// <summary>
        /// Checks an Enterprise serial and the e-mail it is registered to with the vendor's licence server; the
        /// licence server stand-in refuses every serial.
        /// </summary>
        public static ValidateLicenseOnlineResult SendRegistrationEnterprise(string serial, string userOrDomainName)
        {
            LicenseServerResponse response = LicenseServerClient.Validate(serial, ApplicationManager.Descriptor.LicenseProductName, ApplicationManager.Descriptor.LicenseProductVersion);
            // Every refusal maps to InvalidSerial, whatever the reason; the server's message and
            // the user or domain name only go to the log.
            if (!response.Accepted)
            {
                LogManager.LogInfo("Enterprise registration of " + userOrDomainName + " refused: " + response.Message);
                return ValidateLicenseOnlineResult.InvalidSerial;
            }

            return ValidateLicenseOnlineResult.Valid;
        }
    }
}
