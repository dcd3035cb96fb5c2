using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Twilio.Model;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a RDMS service.
    /// </summary>
    public partial class RDMSService : IRDMSService
    {
        #region Properties
        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string ServiceName
        {
            get
            {
                // This is a constant, so renaming the class leaves it unchanged.
                return "RDMSService";
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sends the two factor SMS code.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        /// <param name="emailEnableSSL">if set to <c>true</c> [email enable SSL].</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="twoFactorValidationCode">The two factor validation code.</param>
        /// <param name="specificEmail">The specific email.</param>
        /// <param name="fromEmail">From email.</param>
        /// <returns>The state of success</returns>
        public bool SendTwoFactorSmsCode(string host, int port, bool emailEnableSSL, string userName, string password, string twoFactorValidationCode, string specificEmail, string fromEmail)
        {
            // The SMTP host, port, SSL flag and credentials are forwarded unchanged. No value is
            // checked or stored here.
            return RDMSManager.SendTwoFactorSmsCode(host, port, emailEnableSSL, userName, password, twoFactorValidationCode, specificEmail, fromEmail);
        }
        /// <summary>
        /// Sends the two factor SMS twilio.
        /// </summary>
        /// <param name="twilioAccountSid">The twilio account sid.</param>
        /// <param name="twilioAuthToken">The twilio authentication token.</param>
        /// <param name="twilioFrom">The twilio from.</param>
        /// <param name="twoFactorInfo">The two factor information.</param>
        /// <returns>The message</returns>
        public Message SendTwoFactorSmsTwilio(string twilioAccountSid, string twilioAuthToken, string twilioFrom, TwoFactorInfo twoFactorInfo)
        {
            // The Twilio account id and token are passed through as given. The returned Message is
            // the manager's result.
            return RDMSManager.SendTwoFactorSmsTwilio(twilioAccountSid, twilioAuthToken, twilioFrom, twoFactorInfo);
        }
        /// <summary>
        /// Sends the two factor validation code.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        /// <param name="emailEnableSSL">if set to <c>true</c> [email enable SSL].</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="twoFactorValidationCode">The two factor validation code.</param>
        /// <param name="specificEmail">The specific email.</param>
        /// <param name="fromEmail">From email.</param>
        /// <param name="isPlainText">if set to <c>true</c> [is plain text].</param>
        /// <returns>The state of success</returns>
        public bool SendTwoFactorValidationCode(string host, int port, bool emailEnableSSL, string userName, string password, string twoFactorValidationCode, string specificEmail, string fromEmail, bool isPlainText)
        {
            // This takes the same arguments as SendTwoFactorSmsCode plus isPlainText. All of them
            // are passed unchanged.
            return RDMSManager.SendTwoFactorValidationCode(host, port, emailEnableSSL, userName, password, twoFactorValidationCode, specificEmail, fromEmail, isPlainText);
        }
        #endregion
    }
}
