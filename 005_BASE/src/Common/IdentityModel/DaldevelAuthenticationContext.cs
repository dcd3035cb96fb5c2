using System.Net;

namespace Daldevel.IdentityModel
{
    /// <summary>
    /// What an OpenID Connect sign-in with the vendor's identity provider needs: the provider (authority), the
    /// client, where the provider sends back (redirect), the scopes and the browser that shows the pages
    /// (null for a sign-in without window, e.g. refreshing a token).
    /// </summary>
    public class DaldevelAuthenticationContext
    {
        public DaldevelAuthenticationContext(IDaldevelAuthenticationBrowser browser, string authority, string redirectUri, string clientID, string[] scope)
        {
            Browser = browser;
            Authority = authority;
            RedirectUri = redirectUri;
            ClientID = clientID;
            Scope = scope ?? new string[0];
        }

        public string Authority { get; }

        public IDaldevelAuthenticationBrowser Browser { get; }

        public string ClientID { get; }

        /// <summary>Ask the provider to show its sign-in page even when a session exists.</summary>
        public bool ForcePrompt { get; set; }

        public string RedirectUri { get; }

        public string[] Scope { get; }

        public IWebProxy WebProxy { get; set; }
    }
}
