/*
 * Sends two-factor validation codes by three routes. Both e-mail routes build a body and pass it
 * to SendMail, which connects to the given SMTP server and signs in only when a user name is set.
 * SendMail also turns SMTP, format and state errors into false. The Twilio route posts a form with
 * basic authentication and waits synchronously. It returns a Message whose failure fields come
 * from the HTTP status when the answer does not fill them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Twilio.Model;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Sends the validation codes of the server-side two-factor kinds: by e-mail (SMTP), by text message through an
    /// e-mail-to-SMS gateway address, or by text message through Twilio's messaging API.
    /// </summary>
    public static class RDMSManager
    {
        /// <summary>
        /// {0} takes the account SID, which is escaped before it is put into the URL.
        /// </summary>
        private const string TwilioApi = "https://api.twilio.com/2010-04-01/Accounts/{0}/Messages.json";

        /// <summary>Sends the code as a plain text e-mail to the gateway address that turns it into a text message.</summary>
        public static bool SendTwoFactorSmsCode(string host, int port, bool emailEnableSSL, string userName, string password, string twoFactorValidationCode, string specificEmail, string fromEmail)
        {
            // The subject is empty and the code is the whole plain-text body, so the resulting
            // text message carries only the code.
            return SendMail(host, port, emailEnableSSL, userName, password, fromEmail, specificEmail, string.Empty, twoFactorValidationCode, true);
        }

        /// <summary>
        /// Asks Twilio to text the factor's code (its Key) to the phone number the factor names (its AccountName).
        /// The answer is Twilio's message, whose status or error tells what happened.
        /// </summary>
        public static Message SendTwoFactorSmsTwilio(string twilioAccountSid, string twilioAuthToken, string twilioFrom, TwoFactorInfo twoFactorInfo)
        {
            // A missing account, token or destination number throws instead of returning a failed
            // message.
            if (string.IsNullOrEmpty(twilioAccountSid) || string.IsNullOrEmpty(twilioAuthToken) || twoFactorInfo == null || string.IsNullOrEmpty(twoFactorInfo.AccountName))
            {
                throw new ArgumentException("The Twilio account, its token and the phone number are required.");
            }

            using (var client = new HttpClient())
            {
                // Basic authentication is the ASCII text "sid:token" in Base64.
                string credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(twilioAccountSid + ":" + twilioAuthToken));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                // A null sender or code is sent as an empty form value.
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("To", twoFactorInfo.AccountName),
                    new KeyValuePair<string, string>("From", twilioFrom ?? string.Empty),
                    new KeyValuePair<string, string>("Body", twoFactorInfo.Key ?? string.Empty),
                });

                // Waiting on the task blocks the calling thread until Twilio answers.
                using (HttpResponseMessage response = client.PostAsync(string.Format(TwilioApi, Uri.EscapeDataString(twilioAccountSid)), content).GetAwaiter().GetResult())
                {
                    string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // An empty or "null" answer body still gives a Message object, so callers
                    // never receive null here.
                    var message = string.IsNullOrWhiteSpace(text) ? new Message() : JsonConvert.DeserializeObject<Message>(text) ?? new Message();
                    if (!response.IsSuccessStatusCode)
                    {
                        // Error fields from the JSON body are kept; only missing ones are filled,
                        // for example with 401 and "Unauthorized".
                        message.Status = "failed";
                        message.ErrorCode = message.ErrorCode ?? (int)response.StatusCode;
                        message.ErrorMessage = message.ErrorMessage ?? response.ReasonPhrase;
                    }

                    return message;
                }
            }
        }

        /// <summary>Sends the validation code by e-mail (plain text or HTML).</summary>
        public static bool SendTwoFactorValidationCode(string host, int port, bool emailEnableSSL, string userName, string password, string twoFactorValidationCode, string specificEmail, string fromEmail, bool isPlainText)
        {
            // The HTML body encodes the code so characters such as < or & show as text; the
            // plain-text body is used as given.
            string body = isPlainText
                ? "Your validation code: " + twoFactorValidationCode
                : "<html><body><p>Your validation code:</p><p><b>" + WebUtility.HtmlEncode(twoFactorValidationCode) + "</b></p></body></html>";
            return SendMail(host, port, emailEnableSSL, userName, password, fromEmail, specificEmail, "Validation code", body, isPlainText);
        }

        private static bool SendMail(string host, int port, bool enableSsl, string userName, string password, string from, string to, string subject, string body, bool isPlainText)
        {
            // A missing server or recipient returns false without trying to connect.
            if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(to))
            {
                return false;
            }

            try
            {
                // A port of 0 or below falls back to 25, and an empty sender address falls back to
                // the user name.
                using (var client = new SmtpClient(host, port > 0 ? port : 25) { EnableSsl = enableSsl })
                using (var mail = new MailMessage(string.IsNullOrWhiteSpace(from) ? userName : from, to, subject, body) { IsBodyHtml = !isPlainText })
                {
                    // With no user name, no credentials are set on the client.
                    if (!string.IsNullOrEmpty(userName))
                    {
                        client.Credentials = new NetworkCredential(userName, password);
                    }

                    client.Send(mail);
                    return true;
                }
            }
            catch (Exception exception) when (exception is SmtpException || exception is FormatException || exception is InvalidOperationException)
            {
                // Only these three exception kinds become false; any other exception reaches the
                // caller.
                LogManager.LogError(exception);
                return false;
            }
        }
    }
}
