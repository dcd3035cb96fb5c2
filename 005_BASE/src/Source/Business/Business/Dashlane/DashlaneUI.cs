/*
 * Supplies Dashlane two-factor passcodes by showing a login dialog through UIService. The
 * email-token and OTP requests both go through GetPasscode. GetPasscode turns a blank or cancelled
 * dialog into Passcode.Cancel and otherwise wraps the trimmed code with the remember choice.
 * RememberMe is static, so the last choice is shared by every instance and later call.
 */
using PasswordManagerAccess.Dashlane;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DashlaneUI : Ui
    {
        private static bool RememberMe { get; set; }

        public override Passcode ProvideEmailPasscode(int attempt)
        {
            // An attempt above zero means the previous code was rejected, so an error is shown
            // before asking again.
            if (attempt > 0)
            {
                UIService.ShowErrorMessage(MsgResources.DashlaneEmailSecurityTokenInvalid, false);
            }

            var result = GetPasscode(DashlanePasscodeType.EmailToken);

            // GetAnswer uses the "resend" string for a retry request, and only this email path
            // converts it to Passcode.Resend.
            return result.Code == "resend" ? Passcode.Resend : result;
        }

        public override Passcode ProvideGoogleAuthPasscode(int attempt)
        {
            if (attempt > 0)
            {
                UIService.ShowErrorMessage(MsgResources.DashlaneGoogleAuthCodeInvalid, false);
            }

            return GetPasscode(DashlanePasscodeType.OtpToken);
        }

        /// <summary>
        /// Returns "resend" for a retry, an empty string for a cancel or blank entry, and otherwise
        /// the trimmed text. RememberMe is updated only when the dialog was neither retried nor
        /// cancelled.
        /// </summary>
        private static string GetAnswer(DashlanePasscodeType passcodeType)
        {
            var dashlaneLoginResult = UIService.ShowDashlaneTwoFactorLogin(passcodeType);

            if (dashlaneLoginResult.Retry)
            {
                return "resend";
            }

            if(dashlaneLoginResult.Canceled)
            {
                return string.Empty;
            }

            var answer = dashlaneLoginResult.Result;
            RememberMe = dashlaneLoginResult.Remember;

            if (!string.IsNullOrEmpty(answer))
            {
                return answer.Trim();
            }

            return string.Empty;
        }

        private static Passcode GetPasscode(DashlanePasscodeType passcodeType)
        {
            var answer = GetAnswer(passcodeType);
            // An empty answer is how cancellation reaches this method, so it maps to
            // Passcode.Cancel.
            if (answer != string.Empty)
            {
                return new Passcode(answer, RememberMe);
            }

            return Passcode.Cancel;
        }
    }
}
