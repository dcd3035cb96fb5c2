/*
 * Hosts a web page in a modal GTK dialog for Azure sign-in and reports back through the IWebUI
 * events. Open blocks: it parents the dialog to the current modal window, loads the URL, and runs
 * the dialog loop until Close answers Accept or the user dismisses it. It then unregisters,
 * destroys the dialog and raises OnClosing. Each finished page load asks the page for its outer
 * HTML, which arrives later in JsReadyHandler and is kept in lastHtml. OnNavigating fires only
 * when a load fails, passing the failing URI with the HTML of the last finished page.
 */
using Client.Controls;
using Client.Helpers;
using Daldevel.ADAL;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;

namespace Client.Views.Login
{
    public class AzureAuthenticationView : Dialog, IWebUI
    {
        [Builder.Object] private readonly Box vbox;
        private readonly WebView webView;
        /// <summary>
        /// Outer HTML of the most recently finished page; null until the first script result
        /// arrives.
        /// </summary>
        private string lastHtml;

        public AzureAuthenticationView() : this(BuilderHelper.CreateBuilder("Views.Login.AzureAuthenticationView"))
        {
        }

        private AzureAuthenticationView(Builder builder) : base(builder.GetObject("AzureAuthenticationWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            var view = WebView.NewWebView();
            webView = new WebView(view, WebView.webview_get_view(view));
            webView.OnLoadChanged += new WebView.LoadChangedHandler(ChangedHandler);
            webView.OnLoadFailed += new WebView.LoadFailedHandler(FailedHandler);
            webView.OnJsReadyHandler += new WebView.JsReadyHandler(JsReadyHandler);

            webView.AcceptCookies();

            vbox.PackStart(webView, true, true, 0);
        }

        public event WebUIDelegate OnClosing;
        public event WebUINavigationDelegate OnNavigating;

        public bool Canceled { get; private set; }

        public void Close()
        {
            Respond(ResponseType.Accept);
        }

        public void Open(string url)
        {
            TransientFor = UIManager.GetCurrentModalWindow();
            UIManager.RegisterModalWindow(this);

            webView.Open(url);

            ShowAll();

            var response = Run();
            // Any response other than Accept, such as closing the window from its title bar,
            // counts as canceled; Close is what sends Accept.
            Canceled = response != (int)ResponseType.Accept;

            UIManager.UnregisterModalWindow();
            Destroy();

            // Raised after Destroy, so by the time listeners run the dialog is already torn down.
            OnClosing?.Invoke(this);
        }

        private bool ChangedHandler(WebView.LoadChangedStruct evnt)
        {
            if (evnt.evntType == WebKit.LoadEvent.Finished)
            {
                webView.EvaluateJavaScript("document.documentElement.outerHTML.toString()");
            }

            return true;
        }

        private bool FailedHandler(string failedUri, string message)
        {
            OnNavigating?.Invoke(this, new Uri(failedUri), lastHtml);

            return true;
        }

        private void JsReadyHandler()
        {
            lastHtml = webView.GetJavaScriptRespond();
        }
    }
}
