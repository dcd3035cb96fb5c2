/*
 * Runs the Dropbox OAuth2 token flow in an embedded browser dialog and captures the access token.
 * The constructor creates a random state value, builds the authorize URL with the localhost
 * redirect, loads it and shows the dialog at once. Both finished and failed loads pass the page
 * address to HandleUrl, so the redirect is caught whether its load completes or not. HandleUrl
 * accepts only a redirect whose fragment parses and whose state matches; it then stores the token
 * and closes with Accept. Token stays null if the user closes the dialog first.
 */
using Client.Controls;
using Client.Helpers;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.UI;
using Dropbox.Api;
using Gtk;


namespace Client.Views.Login
{
    public class DropboxValidationView : BaseModalDialog
    {
        [Builder.Object] private readonly Box vbox;

        private readonly WebView webView;

        private const string RedirectUri = "https://localhost/authorize";

        public DropboxValidationView(string appKey) : this(appKey, BuilderHelper.CreateBuilder("Views.Login.DropboxValidationView"))
        {

        }

        private string oauth2State;

        private DropboxValidationView(string appKey, Builder builder) : base(builder.GetObject("DropboxAuthenticationWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            var view = WebView.NewWebView();
            webView = new WebView(view, WebView.webview_get_view(view));
            webView.OnLoadChanged += new WebView.LoadChangedHandler(ChangedHandler);
            webView.OnLoadFailed += new WebView.LoadFailedHandler(FailedHandler);

            webView.AcceptCookies();

            vbox.PackStart(webView, true, true, 0);


            // Format N gives 32 hex digits without dashes; the value must come back unchanged in
            // the redirect fragment for the token to be taken.
            this.oauth2State = System.Guid.NewGuid().ToString("N");

            System.Uri authorizeUri = DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Token, appKey, new System.Uri(RedirectUri), this.oauth2State);

            webView.Open(authorizeUri.ToString());

            ShowAll();
        }

        public string Token { get; set; }

        public void Open(string url)
        {
           webView.Open(url);
        }

        public void Close()
        {
           webView.CloseWebView();
           Respond(ResponseType.Accept);
        }

        public void SetToken(string token)
        {
            Token = token;

            webView.CloseWebView();
            Close();
        }

        private void HandleUrl(string url)
        {
            var uri = new System.Uri(url);

            // Prefix match ignoring case, so the redirect address followed by any fragment passes,
            // while every other page is ignored.
            if (!uri.ToString().StartsWith(RedirectUri, System.StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            try
            {
                // A missing or malformed fragment throws ArgumentException, caught below so the
                // dialog simply stays open.
                var result = DropboxOAuth2Helper.ParseTokenFragment(uri);

                if (result.State != oauth2State)
                {
                    return;
                }

                SetToken(result.AccessToken);
            }
            catch (System.ArgumentException)
            {
                return;
            }
        }

        private bool ChangedHandler(WebView.LoadChangedStruct evnt)
        {
            // Skips a null or empty address, which new Uri cannot parse.
            if (evnt.evntType == WebKit.LoadEvent.Finished && !string.IsNullOrEmpty(webView.GetUri()))
            {
                var uri = new System.Uri(webView.GetUri());
                HandleUrl(uri.ToString());
            }

            return true;
        }

        private bool FailedHandler(string failedUri,string message)
        {
            var uri = new System.Uri(failedUri);

            HandleUrl(uri.ToString());

            return true;
        }

    }
}
