/*
 * Hosts a web connection inside a native WebKit-based view. The constructor creates the view,
 * hooks its load events, and starts an optional repeating refresh timer and an optional one-shot
 * delayed refresh. Setup must run before Connect, because it builds the URL that Connect opens.
 * Each finished page load may trigger automatic login filling and restarts the repeating refresh.
 * The timers fire off the UI thread, so reloads are posted through Gtk.Application.Invoke, and
 * both timers are stopped and disposed when the widget is destroyed.
 */
using System;
using System.Timers;
using Client.Controls;
using Client.Enums;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Embedded
{
    public class EmbeddedWebBrowserView : BaseEmbeddedView
    {
        private readonly System.Timers.Timer autoRefreshTimer;
        private readonly System.Timers.Timer delayedRefreshTimer;

        private readonly IWebConnection webConnection;
        private readonly Client.Controls.WebView webView;

        /// <summary>
        /// Passed to WebBrowserManager.FillAutoLogin; set after the first successful submission.
        /// </summary>
        private bool alreadySubmitted;

        /// <summary>
        /// Time of the last automatic login submission, or null if none has happened yet.
        /// </summary>
        private DateTime? submittedDate;
        private string url;

        public EmbeddedWebBrowserView(EmbeddedConnectionResult result) : base(result)
        {
            webConnection = Connection.AsWebConnection();

            IntPtr ret = WebView.NewWebView();
            webView = new Client.Controls.WebView(ret, WebView.webview_get_view(ret));
            webView.OnLoadChanged += LoadChangedHandler;
            webView.AcceptCookies();

            if (webConnection.AutomaticRefresh)
            {
                // The setting is in minutes, converted to milliseconds; for example 5 gives 5 × 60
                // × 1000 = 300000 ms, repeating.
                autoRefreshTimer = new System.Timers.Timer(webConnection.AutomaticRefreshTime * 60 * 1000);
                autoRefreshTimer.Elapsed += AutoRefreshTimer_Tick;
                autoRefreshTimer.Start();
            }

            if (webConnection.DelayedRefreshTime > 0)
            {
                // The setting is in seconds; for example 10 gives 10000 ms, and the tick handler
                // stops the timer after its first firing.
                delayedRefreshTimer = new System.Timers.Timer(webConnection.DelayedRefreshTime * 1000);
                delayedRefreshTimer.Elapsed += DelayedRefreshTimer_Tick;
                delayedRefreshTimer.Start();
            }

            // Either timer may never have been created, hence the null-conditional calls.
            Destroyed += (sender, args) =>
            {
                autoRefreshTimer?.Stop();
                autoRefreshTimer?.Dispose();
                delayedRefreshTimer?.Stop();
                delayedRefreshTimer?.Dispose();
            };

            Add(webView);
        }

        /// <summary>
        /// True if no login has been submitted yet or the last submission was under 60 seconds ago;
        /// for example 30 s ago gives true and autofill still runs, while 90 s ago gives false and
        /// autofill stops.
        /// </summary>
        private bool IsNotSubmittedExpired =>
            !submittedDate.HasValue || (DateTime.Now - submittedDate.Value).TotalSeconds < 60;

        public override bool Connect()
        {
            webView.Open(url);
            return true;
        }

        public override bool Setup(Connection connection, OpenConnectionMode mode)
        {
            // The entry's variables ($HOST$, custom ones), then the global ones ($DATE_YEAR$) as the external browser gets them.
            url = VariableManager.ExpandVariables(VariableManager.FormatUri(webConnection.WebBrowserUrl, connection));

            if (webConnection != null
                && !string.IsNullOrEmpty(webConnection.WebBrowserUserName)
                && !string.IsNullOrEmpty(webConnection.WebBrowserPassword)
                &&
                webConnection.AuthenticationMode == WebBrowserAuthenticationMode.BasicAuthentication)
            {
                url = WebBrowserService.InsertBasicAuthentication(url, webConnection.WebBrowserUserName,
                    webConnection.WebBrowserDomain, webConnection.WebBrowserPassword,
                    webConnection.UrlEncodeBasicAuthentication);
            }

            return true;
        }

        private void AutoRefreshTimer_Tick(object sender, EventArgs args)
        {
            // Elapsed runs on a thread-pool thread, so the reload is posted to the Gtk main loop.
            Gtk.Application.Invoke(delegate { webView.ReloadPage(false); });
        }

        private void DelayedRefreshTimer_Tick(object sender, EventArgs e)
        {
            delayedRefreshTimer.Stop();
            Gtk.Application.Invoke(delegate { webView.ReloadPage(false); });
        }

        /// <summary>
        /// Acts only on the load-finished event and returns true for every event.
        /// </summary>
        private bool LoadChangedHandler(Client.Controls.WebView.LoadChangedStruct evnt)
        {
            if (evnt.evntType == (int)Client.Controls.WebView.WebKitLoadEvent.WEBKIT_LOAD_FINISHED)
            {
                if (webConnection != null && webConnection.AutoFillLogin && IsNotSubmittedExpired)
                {
                    bool submitted;
                    WebBrowserManager.FillAutoLogin(webView, webConnection,
                        alreadySubmitted, out submitted);

                    if (submitted)
                    {
                        alreadySubmitted = true;
                        submittedDate = DateTime.Now;
                    }
                }
                // Restarting the timer means the automatic refresh interval counts from the last
                // completed page load.
                ResetAutoRefreshTimer();
                return true;
            }
            return true;
        }

        private void ResetAutoRefreshTimer()
        {
            // autoRefreshTimer exists only when AutomaticRefresh is on, so this guard keeps the
            // calls below from touching a null timer.
            if (!webConnection.AutomaticRefresh)
                return;

            autoRefreshTimer.Stop();
            autoRefreshTimer.Start();
        }
    }
}
