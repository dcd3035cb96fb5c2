/*
 * Wraps a native web view as a Gtk widget, where one pointer (handle) is the object every native
 * call works on and another (raw) is the widget given to the Gtk base class. Each public method
 * forwards to a static partial function and passes handle along. Each event keeps at most one
 * delegate in a private field and registers that same delegate for the handle, so adding replaces
 * any earlier subscriber and removing unregisters by passing null. Native strings come back as
 * pointers and are turned into managed strings with Marshal.PtrToStringAuto.
 */
namespace Client.Controls
{
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Managers;
    using Gtk;
    using System;
    using System.Runtime.InteropServices;

    public partial class WebView : Gtk.Widget, IWebView
    {
        private const string lib = "lib/libWebView.so";
        /// <summary>
        /// Members take their values from declaration order, 0 for WEBKIT_LOAD_STARTED through 3
        /// for WEBKIT_LOAD_FINISHED, so reordering them changes which number each name stands for.
        /// </summary>
        public enum WebKitLoadEvent
        {
            WEBKIT_LOAD_STARTED,
            WEBKIT_LOAD_REDIRECTED,
            WEBKIT_LOAD_COMMITED,
            WEBKIT_LOAD_FINISHED
        };

        /// <summary>
        /// DecidePolicyHandler receives this type as a parameter, so incoming numbers map to these
        /// members by order: 0 is navigation, 1 is new window, 2 is response.
        /// </summary>
        public enum WebKitPolicyDecisionType
        {
            WEBKIT_POLICY_DECISION_TYPE_NAVIGATION_ACTION,
            WEBKIT_POLICY_DECISION_TYPE_NEW_WINDOW_ACTION,
            WEBKIT_POLICY_DECISION_TYPE_RESPONSE
        }

        public struct LoadChangedStruct
        {
            public int view;
            public int user_data;
            public int evntType;
        }

        /// <summary>
        /// Hands the application home directory to the handle as the place where cookies are saved.
        /// </summary>
        public void AcceptCookies()
        {
            set_cookies_save_path(handle, FileManager.ApplicationHomeDirectory);
        }

        public delegate bool DecidePolicyHandler(IntPtr view, IntPtr decision, WebKitPolicyDecisionType type);
        /// <summary>
        /// Only one handler is ever kept: a second += overwrites the first in the field and in the
        /// native registration, so the first one stops being called.
        /// </summary>
        public event DecidePolicyHandler OnDecidePolicyHandler
        {
            add
            {
                this.onDecidePolicyHandler = value;
                set_callback_decide_policy(handle, this.onDecidePolicyHandler);
            }
            remove
            {
                // Clears the handler whatever delegate the caller passes, then registers null so
                // the handle stops calling back.
                this.onDecidePolicyHandler = null;
                set_callback_decide_policy(handle, this.onDecidePolicyHandler);
            }
        }

        public delegate void JsReadyHandler();
        public event JsReadyHandler OnJsReadyHandler
        {
            add
            {
                this.onJsReadyHandler = value;
                set_callback_js_ready(handle, this.onJsReadyHandler);
            }
            remove
            {
                this.onJsReadyHandler = null;
                set_callback_js_ready(handle, this.onJsReadyHandler);
            }
        }

        public delegate bool LoadChangedHandler(LoadChangedStruct evnt);
        public event LoadChangedHandler OnLoadChanged
        {
            add
            {
                this.onLoadChanged = value;
                set_callback_load_changed(handle, this.onLoadChanged);
            }
            remove
            {
                this.onLoadChanged = null;
                set_callback_load_changed(handle, this.onLoadChanged);
            }
        }

        public delegate bool LoadFailedHandler(string failedUri, string message);
        public event LoadFailedHandler OnLoadFailed
        {
            add
            {
                this.onLoadFailed = value;
                set_callback_load_failed(handle, this.onLoadFailed);
            }
            remove
            {
                this.onLoadFailed = null;
                set_callback_load_failed(handle, this.onLoadFailed);
            }
        }

        public static partial IntPtr NewWebView();

        public void CloseWebView()
        {
            close();
        }

        private static partial void load_html(IntPtr obj, string html);

        private static partial void load_uri(IntPtr obj, string uri);

        private static partial void close();

        private static partial bool set_callback_decide_policy(IntPtr webview, DecidePolicyHandler fn);

        private static partial bool set_callback_load_changed(IntPtr webview, LoadChangedHandler fn);

        private static partial bool set_callback_load_failed(IntPtr webview, LoadFailedHandler fn);

        public void EvaluateJavaScript(string script)
        {
            evaluate_javascript(handle, script);
        }

        /// <summary>
        /// These fields hold the delegates given to the handle, so each one stays referenced for as
        /// long as it is registered.
        /// </summary>
        private event DecidePolicyHandler onDecidePolicyHandler;
        private event JsReadyHandler onJsReadyHandler;
        private event LoadChangedHandler onLoadChanged;
        private event LoadFailedHandler onLoadFailed;

        private readonly IntPtr handle;

        private static partial void evaluate_javascript(IntPtr webview, string script);

        private static partial bool set_cookies_save_path(IntPtr webview, string path);

        private static partial IntPtr webview_get_decision_uri(IntPtr decision);

        private static partial IntPtr webview_get_uri(IntPtr webview);

        /// <summary>
        /// handle is kept for every later native call, while raw becomes the Gtk widget itself;
        /// DestUnset stops the widget from acting as a drag-and-drop target.
        /// </summary>
        public WebView(IntPtr handle, IntPtr raw) : base(raw)
        {
            this.handle = handle;
            Drag.DestUnset(this);
        }

        public static partial IntPtr webview_get_view(IntPtr webview);

        private static partial string get_evaluate_javascript_string(IntPtr obj);

        private static partial bool set_callback_js_ready(IntPtr webview, JsReadyHandler fn);

        private static partial void webview_reload_page(IntPtr webview, bool bypassCache);

        public string GetDecisionUri(IntPtr decision)
        {
            var ptr = webview_get_decision_uri(decision);
            // A zero pointer gives an empty string instead of going through PtrToStringAuto.
            return ptr == IntPtr.Zero ? string.Empty : Marshal.PtrToStringAuto(ptr);
        }

        public string GetUri()
        {
            // There is no zero check here, so a zero pointer gives null, because PtrToStringAuto
            // returns null for IntPtr.Zero.
            return Marshal.PtrToStringAuto(webview_get_uri(handle));
        }

        public void LoadHtml(string html)
        {
            load_html(handle, html);
        }

        public void Open(string url)
        {
            load_uri(handle, url);
        }

        public void ReloadPage(bool bypassCache)
        {
            webview_reload_page(handle, bypassCache);
        }

        public string GetJavaScriptRespond()
        {
            return get_evaluate_javascript_string(handle);
        }
    }
}
