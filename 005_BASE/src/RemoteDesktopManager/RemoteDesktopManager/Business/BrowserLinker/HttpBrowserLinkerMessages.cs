using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Plugins.Data
{
    /// <summary>
    /// A request of the browser extension to the program's local HTTP listener (JSON). Values other than the
    /// request type, id, key and verifier come encrypted with the AES key agreed at association (Base64).
    /// </summary>
    public class HttpBrowserLinkerRequest
    {
        public string ApplicationKey { get; set; }

        public string DestinationGroup { get; set; }

        public string Id { get; set; }

        public string ImageBytes { get; set; }

        /// <summary>The AES key (Base64) the extension proposes when it associates.</summary>
        public string Key { get; set; }

        public string Login { get; set; }

        public string Name { get; set; }

        public string Nonce { get; set; }

        public string Password { get; set; }

        public bool PrivateVault { get; set; }

        public string Realm { get; set; }

        public string RequestType { get; set; }

        public string SubmitUrl { get; set; }

        public string Url { get; set; }

        public string Uuid { get; set; }

        /// <summary>The nonce encrypted with the key: proves the extension holds the key.</summary>
        public string Verifier { get; set; }
    }

    /// <summary>The program's answer to a <see cref="HttpBrowserLinkerRequest"/>.</summary>
    public class HttpBrowserLinkerResponse
    {
        public HttpBrowserLinkerResponse(string requestType)
        {
            this.RequestType = requestType;
            this.Entries = new List<HttpBrowserLinkerResponseEntry>();
        }

        public string AppName { get; set; }

        public HttpBrowserLinkerCapabilities Capabilities { get; set; }

        public int Count { get; set; }

        public List<HttpBrowserLinkerResponseEntry> Entries { get; set; }

        public string Error { get; set; }

        public string Id { get; set; }

        public string Nonce { get; set; }

        public string RequestType { get; set; }

        public bool Success { get; set; }

        public string Verifier { get; set; }

        public string Version { get; set; }
    }

    /// <summary>One matching entry in a response: its login and the HTML elements to fill.</summary>
    public class HttpBrowserLinkerResponseEntry
    {
        public string CustomJavascript { get; set; }

        public string Domain { get; set; }

        public string DomainHtmlElementName { get; set; }

        public string Icon { get; set; }

        public string Login { get; set; }

        /// <summary>The password is not in this answer: the extension asks for it with get-credentials.</summary>
        public bool MustRetrievePassword { get; set; }

        public string Name { get; set; }

        public string Otp { get; set; }

        public string OtpHtmlElementName { get; set; }

        public string Password { get; set; }

        public string PasswordHtmlElementName { get; set; }

        public string SubmitHtmlElementName { get; set; }

        public string UsernameHtmlElementName { get; set; }

        public string Uuid { get; set; }

        public WebCredentialCustomAutoFillHtmlItem[] WebCustomAutoFillHtmlItem { get; set; }
    }

    /// <summary>What the program lets the extension do.</summary>
    public class HttpBrowserLinkerCapabilities
    {
        public bool PrivateVaultSupported { get; set; }
    }

    /// <summary>A custom HTML field the extension fills (value resolved, then encrypted for the answer).</summary>
    public class WebCredentialCustomAutoFillHtmlItem
    {
        public string FormID { get; set; }

        public string HtmlControlID { get; set; }

        public string InputType { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
