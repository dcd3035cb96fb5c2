namespace Client.Controls
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Daldevel.RemoteDesktopManager.Managers;
    using WebKit;

    // The native side of the web view (what the missing lib/libWebView.so gave): a WebKitGTK web view reached through
    // the WebKit binding in stubs/WebKit. The handle is the WebKitWebView itself, which is also the widget. The
    // callbacks the view's events set are kept here per view and called from WebKit's signals.
    public partial class WebView
    {
        public enum LoadEventType
        {
            WEBKIT_LOAD_LOAD_STARTED,
            WEBKIT_LOAD_LOAD_REDIRECTED,
            WEBKIT_LOAD_LOAD_COMMITED,
            WEBKIT_LOAD_LOAD_FINISHED
        }

        private const string CookiesFileName = "WebViewCookies.sqlite";

        /// <summary>
        /// State per view handle. An entry exists from NewWebView until the view's destroy signal.
        /// </summary>
        private static readonly Dictionary<IntPtr, NativeState> nativeStates = new Dictionary<IntPtr, NativeState>();

        /// <summary>
        /// Only the last view made is tracked, so close acts on that view alone.
        /// </summary>
        private static IntPtr lastCreatedView;

        // The thread that made the views (GTK's); WebKit is called on it only.
        private static int gtkThreadId;

        public static partial IntPtr NewWebView()
        {
            // Each call records the current thread as GTK's. Until a view exists, OnGtkThread runs
            // actions inline.
            gtkThreadId = Environment.CurrentManagedThreadId;
            IntPtr view = NativeWebView.Create();
            // The state exists before any signal handler is connected.
            nativeStates[view] = new NativeState();
            lastCreatedView = view;

            NativeWebView.ConnectLoadChanged(view, OnNativeLoadChanged);
            NativeWebView.ConnectLoadFailed(view, OnNativeLoadFailed);
            NativeWebView.ConnectDecidePolicy(view, OnNativeDecidePolicy);
            NativeWebView.ConnectDestroy(view, OnNativeDestroy);
            return view;
        }

        public static partial IntPtr webview_get_view(IntPtr webview) => webview;

        private static partial void load_html(IntPtr obj, string html)
        {
            OnGtkThread(() => NativeWebView.LoadHtml(obj, html, null));
        }

        private static partial void load_uri(IntPtr obj, string uri)
        {
            OnGtkThread(() => NativeWebView.LoadUri(obj, uri));
        }

        // Closes the view last opened (a sign-in window's, once it has what it waited for): it stops loading and
        // hands no more events to the program.
        private static partial void close()
        {
            if (lastCreatedView == IntPtr.Zero || !nativeStates.TryGetValue(lastCreatedView, out NativeState state))
                return;

            // Closed is set first, so events raised while loading stops are dropped by OpenState.
            // The state stays in the map until the destroy signal.
            state.Closed = true;
            NativeWebView.StopLoading(lastCreatedView);
        }

        private static partial bool set_callback_decide_policy(IntPtr webview, DecidePolicyHandler fn)
        {
            return Update(webview, state => state.DecidePolicy = fn);
        }

        private static partial bool set_callback_load_changed(IntPtr webview, LoadChangedHandler fn)
        {
            return Update(webview, state => state.LoadChanged = fn);
        }

        private static partial bool set_callback_load_failed(IntPtr webview, LoadFailedHandler fn)
        {
            return Update(webview, state => state.LoadFailed = fn);
        }

        private static partial bool set_callback_js_ready(IntPtr webview, JsReadyHandler fn)
        {
            return Update(webview, state => state.JsReady = fn);
        }

        // Runs the script; when WebKit hands back its value, it is kept as the view's last answer and the js-ready
        // callback is called.
        private static partial void evaluate_javascript(IntPtr webview, string script)
        {
            OnGtkThread(() => NativeWebView.EvaluateJavaScript(webview, script, result =>
            {
                if (!nativeStates.TryGetValue(webview, out NativeState state))
                    return;

                // A null result is kept as an empty string, so get_evaluate_javascript_string
                // never returns null. The value is stored even after close; only the callback is
                // held back.
                state.JavaScriptResult = result ?? string.Empty;
                if (!state.Closed)
                    state.JsReady?.Invoke();
            }));
        }

        private static partial string get_evaluate_javascript_string(IntPtr obj)
        {
            return nativeStates.TryGetValue(obj, out NativeState state) ? state.JavaScriptResult : string.Empty;
        }

        // Cookies of the web views are kept in a file of the given folder.
        private static partial bool set_cookies_save_path(IntPtr webview, string path)
        {
            // A zero handle or an empty path is refused without touching the disk.
            if (webview == IntPtr.Zero || string.IsNullOrEmpty(path))
                return false;

            try
            {
                // The folder is created when missing. Only IO and access errors are logged and
                // turned into false; other exceptions propagate.
                Directory.CreateDirectory(path);
                NativeWebView.SetPersistentCookies(webview, System.IO.Path.Combine(path, CookiesFileName));
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogManager.LogDebug(ex, false, true);
                return false;
            }
        }

        private static partial IntPtr webview_get_decision_uri(IntPtr decision) => NativeWebView.GetDecisionUri(decision);

        private static partial IntPtr webview_get_uri(IntPtr webview) => NativeWebView.GetUri(webview);

        private static partial void webview_reload_page(IntPtr webview, bool bypassCache)
        {
            // Also called by the entry's refresh timers, from a pool thread.
            OnGtkThread(() => NativeWebView.Reload(webview, bypassCache));
        }

        private static void OnGtkThread(System.Action action)
        {
            // Before any view is made, gtkThreadId is 0 and the action runs on the caller's
            // thread. A call from another thread is queued to GTK's main loop and returns before
            // the action has run.
            if (gtkThreadId == 0 || Environment.CurrentManagedThreadId == gtkThreadId)
                action();
            else
                Gtk.Application.Invoke((sender, args) => action());
        }

        private static bool Update(IntPtr webview, Action<NativeState> update)
        {
            if (!nativeStates.TryGetValue(webview, out NativeState state))
                return false;

            update(state);
            return true;
        }

        private static NativeState OpenState(IntPtr view)
        {
            // A closed view gets no more callbacks, though its state stays until destroy.
            return nativeStates.TryGetValue(view, out NativeState state) && !state.Closed ? state : null;
        }

        private static void OnNativeLoadChanged(IntPtr view, int loadEvent)
        {
            OpenState(view)?.LoadChanged?.Invoke(new LoadChangedStruct
            {
                view = unchecked((int)view.ToInt64()),
                user_data = 0,
                evntType = loadEvent
            });
        }

        private static bool OnNativeLoadFailed(IntPtr view, string failingUri, string message)
        {
            LoadFailedHandler handler = OpenState(view)?.LoadFailed;
            // Without a callback, or once closed, this returns false and leaves the failure to
            // WebKit's default handling.
            return handler != null && handler(failingUri ?? string.Empty, message ?? string.Empty);
        }

        // A callback that takes over a navigation (returns true) has dealt with it: WebKit does not follow it.
        private static bool OnNativeDecidePolicy(IntPtr view, IntPtr decision, int decisionType)
        {
            DecidePolicyHandler handler = OpenState(view)?.DecidePolicy;
            if (handler == null || !handler(view, decision, (WebKitPolicyDecisionType)decisionType))
                return false;

            // Ignoring the decision stops WebKit from following the navigation.
            NativeWebView.IgnoreDecision(decision);
            return true;
        }

        private static void OnNativeDestroy(IntPtr view)
        {
            // Later events for this handle find no state; resetting lastCreatedView makes close do
            // nothing.
            nativeStates.Remove(view);
            if (lastCreatedView == view)
                lastCreatedView = IntPtr.Zero;
        }

        private sealed class NativeState
        {
            public bool Closed { get; set; }

            public DecidePolicyHandler DecidePolicy { get; set; }

            public string JavaScriptResult { get; set; } = string.Empty;

            public JsReadyHandler JsReady { get; set; }

            public LoadChangedHandler LoadChanged { get; set; }

            public LoadFailedHandler LoadFailed { get; set; }
        }
    }
}
