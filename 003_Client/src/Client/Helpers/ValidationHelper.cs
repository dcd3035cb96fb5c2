using System;
using System.Net.Mail;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Helpers
{
    /// <summary>
    /// Checks of what the user typed in a window: e-mail addresses and web addresses.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// True for a single e-mail address (name@domain, the domain holding a dot).
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            email = email.Trim();

            try
            {
                var address = new MailAddress(email);
                if (!string.Equals(address.Address, email, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                string host = address.Host;
                return host.Contains(".") && !host.StartsWith(".") && !host.EndsWith(".");
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// True for an absolute http or https address with a host.
        /// </summary>
        public static bool IsValidWebUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            return Uri.TryCreate(url.Trim(), UriKind.Absolute, out Uri uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                   && !string.IsNullOrEmpty(uri.Host);
        }

        /// <summary>
        /// As <see cref="IsValidWebUrl"/>, telling the user when the address is not valid.
        /// </summary>
        public static bool IsValidWebUrlWithMessage(string url)
        {
            if (IsValidWebUrl(url))
            {
                return true;
            }

            UIManager.ShowValidationMessage(MsgResources.ThisUrlIsInvalid);
            return false;
        }
    }
}
