/*
 * Sends two-factor codes, either through mail-server settings (host, port, SSL flag, credentials,
 * recipient and sender) or through Twilio account settings. It also creates the
 * IRDMSConnectionDataSource.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Twilio.Model;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMSService : IService
    {
        bool SendTwoFactorSmsCode(string host, int port, bool emailEnableSSL, string userName, string password, string twoFactorValidationCode, string specificEmail, string fromEmail);
        Message SendTwoFactorSmsTwilio(string twilioAccountSid, string twilioAuthToken, string twilioFrom, TwoFactorInfo twoFactorInfo);
        /// <summary>
        /// Takes the same parameters as SendTwoFactorSmsCode plus isPlainText, which has no
        /// default.
        /// </summary>
        bool SendTwoFactorValidationCode(string host, int port, bool emailEnableSSL, string userName, string password, string twoFactorValidationCode, string specificEmail, string fromEmail, bool isPlainText);
        IRDMSConnectionDataSource CreateRDMSConnectionDataSource();
    }
}
