/*
 * Embedded browser dialog implementing the Daldevel authentication browser contract for a
 * caller-driven sign-in flow. Open only loads the URL. ShowDialog parents the dialog to the
 * current modal window, registers it, runs it modally, then unregisters and destroys it. Every
 * finished load and every failed load raises OnNavigating with the web view's current address,
 * leaving the listener to recognise the end of the flow and call Close. ShowDialog maps the Accept
 * response sent by Close to DialogResult.OK and any other response to Cancel.
 */
using Client.Controls;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Cloud.ApiWrapper;
using Gtk;
using System;
using System.Windows.Forms;
using Daldevel.IdentityModel;


namespace Client.Views.Login
{
    public class LucidAuthenticationView : Dialog, IDaldevelAuthenticationBrowser, IAuthenticationDialog
    {
        [Builder.Object] private readonly Box vbox;

        private readonly WebView webView;

        public LucidAuthenticationView() : this(BuilderHelper.CreateBuilder("Views.Login.LucidAuthenticationView"))
        {
        }

        private LucidAuthenticationView(Builder builder) : base(builder.GetObject("LucidAuthenticationWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            var view = WebView.NewWebView();
            webView = new WebView(view, WebView.webview_get_view(view));
            webView.OnLoadChanged += new WebView.LoadChangedHandler(ChangedHandler);
            webView.OnLoadFailed += new WebView.LoadFailedHandler(FailedHandler);

            webView.AcceptCookies();

            vbox.PackStart(webView, true, true, 0);
        }

        public event DaldevelAuthenticationBrowserClosingEventHandler OnClosing;

        public event DaldevelAuthenticationBrowserNavigatingEventHandler OnNavigating;

        public string UserName { get; set; }

        public string Source { get; set; }

        public void Open(string url)
        {
            webView.Open(url);
        }

        public void AddDiagnostic(string log)
        {
        }

        public void Close()
        {
            Respond(ResponseType.Accept);
        }

        public DialogResult ShowDialog()
        {
            TransientFor = UIManager.GetCurrentModalWindow();
            UIManager.RegisterModalWindow(this);

            ShowAll();

            var response = Run();

            UIManager.UnregisterModalWindow();
            Destroy();

            // Example: closing the window from its title bar gives a non-Accept response, so the
            // result is Cancel.
            if(response == (int)ResponseType.Accept)
            {
                return DialogResult.OK;
            }

            return DialogResult.Cancel;
        }

        private bool ChangedHandler(WebView.LoadChangedStruct evnt)
        {
            if (evnt.evntType == WebKit.LoadEvent.Finished)
            {
                OnNavigating?.Invoke(this, new System.Uri(webView.GetUri()));
            }

            return true;
        }

        private bool FailedHandler(string failedUri, string message)
        {
            // The reported address is read from the web view, not taken from failedUri.
            OnNavigating?.Invoke(this, new Uri(webView.GetUri()));

            return true;
        }
    }
}
