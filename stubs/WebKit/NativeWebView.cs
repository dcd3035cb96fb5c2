// Part of the thin C# binding of WebKitGTK (Debian packages libwebkit2gtk-4.0-37 and libjavascriptcoregtk-4.0-18),
// which has no C# binding in Debian: the calls on a raw WebKitWebView pointer that Client.Controls.WebView makes
// (it holds the native view and its callbacks itself). Each goes to the WebKitGTK libraries through P/Invoke, so the
// real browser engine runs.
using System;
using System.Runtime.InteropServices;

namespace WebKit
{
    public static class NativeWebView
    {
        private const string WebKitLib = "libwebkit2gtk-4.0.so.37";
        private const string JscLib = "libjavascriptcoregtk-4.0.so.18";
        private const string GObjectLib = "libgobject-2.0.so.0";
        private const string GLibLib = "libglib-2.0.so.0";

        private const int CookiePersistentStorageSqlite = 1;

        // Native signatures of the signals and callbacks used (gboolean is an int).
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void LoadChangedNative(IntPtr view, int loadEvent, IntPtr data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int LoadFailedNative(IntPtr view, int loadEvent, IntPtr failingUri, IntPtr error, IntPtr data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DecidePolicyNative(IntPtr view, IntPtr decision, int decisionType, IntPtr data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void DestroyNative(IntPtr widget, IntPtr data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AsyncReadyNative(IntPtr source, IntPtr result, IntPtr data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ClosureNotifyNative(IntPtr data, IntPtr closure);

        // Kept in static fields: native code holds these pointers for the program's life.
        private static readonly LoadChangedNative loadChangedNative = OnLoadChanged;
        private static readonly LoadFailedNative loadFailedNative = OnLoadFailed;
        private static readonly DecidePolicyNative decidePolicyNative = OnDecidePolicy;
        private static readonly DestroyNative destroyNative = OnDestroy;
        private static readonly AsyncReadyNative javaScriptDoneNative = OnJavaScriptDone;
        private static readonly ClosureNotifyNative freeHandleNative = FreeHandle;

        [DllImport(WebKitLib)] private static extern IntPtr webkit_web_view_new();
        [DllImport(WebKitLib)] private static extern void webkit_web_view_load_uri(IntPtr view, IntPtr uri);
        [DllImport(WebKitLib)] private static extern void webkit_web_view_load_html(IntPtr view, IntPtr content, IntPtr baseUri);
        [DllImport(WebKitLib)] private static extern void webkit_web_view_reload(IntPtr view);
        [DllImport(WebKitLib)] private static extern void webkit_web_view_reload_bypass_cache(IntPtr view);
        [DllImport(WebKitLib)] private static extern void webkit_web_view_stop_loading(IntPtr view);
        [DllImport(WebKitLib)] private static extern IntPtr webkit_web_view_get_uri(IntPtr view);
        [DllImport(WebKitLib)] private static extern void webkit_web_view_evaluate_javascript(IntPtr view, IntPtr script, IntPtr length, IntPtr worldName, IntPtr sourceUri, IntPtr cancellable, AsyncReadyNative callback, IntPtr data);
        [DllImport(WebKitLib)] private static extern IntPtr webkit_web_view_evaluate_javascript_finish(IntPtr view, IntPtr result, out IntPtr error);
        [DllImport(WebKitLib)] private static extern IntPtr webkit_web_view_get_context(IntPtr view);
        [DllImport(WebKitLib)] private static extern IntPtr webkit_web_context_get_cookie_manager(IntPtr context);
        [DllImport(WebKitLib)] private static extern void webkit_cookie_manager_set_persistent_storage(IntPtr manager, IntPtr fileName, int storage);
        [DllImport(WebKitLib)] private static extern IntPtr webkit_navigation_policy_decision_get_type();
        [DllImport(WebKitLib)] private static extern IntPtr webkit_navigation_policy_decision_get_navigation_action(IntPtr decision);
        [DllImport(WebKitLib)] private static extern IntPtr webkit_navigation_action_get_request(IntPtr action);
        [DllImport(WebKitLib)] private static extern IntPtr webkit_response_policy_decision_get_type();
        [DllImport(WebKitLib)] private static extern IntPtr webkit_response_policy_decision_get_request(IntPtr decision);
        [DllImport(WebKitLib)] private static extern IntPtr webkit_uri_request_get_uri(IntPtr request);
        [DllImport(WebKitLib)] private static extern void webkit_policy_decision_ignore(IntPtr decision);
        [DllImport(JscLib)] private static extern IntPtr jsc_value_to_string(IntPtr value);
        [DllImport(GObjectLib)] private static extern bool g_type_check_instance_is_a(IntPtr instance, IntPtr type);
        [DllImport(GObjectLib)] private static extern void g_object_unref(IntPtr instance);
        [DllImport(GObjectLib)] private static extern ulong g_signal_connect_data(IntPtr instance, string signal, IntPtr handler, IntPtr data, ClosureNotifyNative destroyData, int flags);
        [DllImport(GLibLib)] private static extern void g_error_free(IntPtr error);

        /// <summary>A new WebKitWebView widget (a floating reference, as GTK constructors give).</summary>
        public static IntPtr Create() => webkit_web_view_new();

        public static void LoadUri(IntPtr view, string uri)
        {
            // A null or empty address becomes about:blank here, so WebKit never gets a NULL uri,
            // which webkit_web_view_load_uri rejects.
            IntPtr native = GLib.Marshaller.StringToPtrGStrdup(string.IsNullOrEmpty(uri) ? "about:blank" : uri);
            try
            {
                webkit_web_view_load_uri(view, native);
            }
            finally
            {
                GLib.Marshaller.Free(native);
            }
        }

        public static void LoadHtml(IntPtr view, string html, string baseUri)
        {
            // A null html becomes an empty page here, so WebKit never gets NULL content, which
            // webkit_web_view_load_html rejects.
            IntPtr content = GLib.Marshaller.StringToPtrGStrdup(html ?? string.Empty);
            IntPtr nativeBase = baseUri == null ? IntPtr.Zero : GLib.Marshaller.StringToPtrGStrdup(baseUri);
            try
            {
                webkit_web_view_load_html(view, content, nativeBase);
            }
            finally
            {
                GLib.Marshaller.Free(content);
                GLib.Marshaller.Free(nativeBase);
            }
        }

        public static void Reload(IntPtr view, bool bypassCache)
        {
            if (bypassCache)
                webkit_web_view_reload_bypass_cache(view);
            else
                webkit_web_view_reload(view);
        }

        public static void StopLoading(IntPtr view) => webkit_web_view_stop_loading(view);

        /// <summary>The address shown (a UTF-8 string owned by the view; zero when none).</summary>
        public static IntPtr GetUri(IntPtr view) => webkit_web_view_get_uri(view);

        /// <summary>
        /// Runs a script in the page; <paramref name="done"/> gets its value as text (null when the script failed),
        /// later, on the GTK main loop.
        /// </summary>
        public static void EvaluateJavaScript(IntPtr view, string script, Action<string> done)
        {
            IntPtr native = GLib.Marshaller.StringToPtrGStrdup(script ?? string.Empty);
            IntPtr data = done == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(done));
            try
            {
                webkit_web_view_evaluate_javascript(view, native, new IntPtr(-1), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, javaScriptDoneNative, data);
            }
            finally
            {
                GLib.Marshaller.Free(native);
            }
        }

        /// <summary>Keeps the cookies of the view's web context in an SQLite file, so sign-ins survive restarts.</summary>
        public static void SetPersistentCookies(IntPtr view, string fileName)
        {
            IntPtr manager = webkit_web_context_get_cookie_manager(webkit_web_view_get_context(view));
            IntPtr native = GLib.Marshaller.StringToPtrGStrdup(fileName);
            try
            {
                webkit_cookie_manager_set_persistent_storage(manager, native, CookiePersistentStorageSqlite);
            }
            finally
            {
                GLib.Marshaller.Free(native);
            }
        }

        /// <summary>The address a navigation or response policy decision is about (UTF-8, owned by WebKit; zero when none).</summary>
        public static IntPtr GetDecisionUri(IntPtr decision)
        {
            if (decision == IntPtr.Zero)
                return IntPtr.Zero;

            IntPtr request = IntPtr.Zero;
            if (g_type_check_instance_is_a(decision, webkit_navigation_policy_decision_get_type()))
            {
                IntPtr action = webkit_navigation_policy_decision_get_navigation_action(decision);
                request = action == IntPtr.Zero ? IntPtr.Zero : webkit_navigation_action_get_request(action);
            }
            else if (g_type_check_instance_is_a(decision, webkit_response_policy_decision_get_type()))
            {
                request = webkit_response_policy_decision_get_request(decision);
            }

            return request == IntPtr.Zero ? IntPtr.Zero : webkit_uri_request_get_uri(request);
        }

        public static void IgnoreDecision(IntPtr decision) => webkit_policy_decision_ignore(decision);

        /// <summary>"load-changed": the handler gets the view and the WebKitLoadEvent (see LoadEvent).</summary>
        public static void ConnectLoadChanged(IntPtr view, Action<IntPtr, int> handler) => Connect(view, "load-changed", loadChangedNative, handler);

        /// <summary>"load-failed": the handler gets the view, the failing address and the error message; true stops WebKit's error page.</summary>
        public static void ConnectLoadFailed(IntPtr view, Func<IntPtr, string, string, bool> handler) => Connect(view, "load-failed", loadFailedNative, handler);

        /// <summary>"decide-policy": the handler gets the view, the decision and its WebKitPolicyDecisionType; true when it decided.</summary>
        public static void ConnectDecidePolicy(IntPtr view, Func<IntPtr, IntPtr, int, bool> handler) => Connect(view, "decide-policy", decidePolicyNative, handler);

        /// <summary>"destroy" of the widget.</summary>
        public static void ConnectDestroy(IntPtr view, Action<IntPtr> handler) => Connect(view, "destroy", destroyNative, handler);

        private static void Connect(IntPtr view, string signal, Delegate native, Delegate handler)
        {
            IntPtr data = GCHandle.ToIntPtr(GCHandle.Alloc(handler));
            g_signal_connect_data(view, signal, Marshal.GetFunctionPointerForDelegate(native), data, freeHandleNative, 0);
        }

        private static T Target<T>(IntPtr data) where T : class
        {
            return data == IntPtr.Zero ? null : GCHandle.FromIntPtr(data).Target as T;
        }

        private static void FreeHandle(IntPtr data, IntPtr closure)
        {
            if (data != IntPtr.Zero)
                GCHandle.FromIntPtr(data).Free();
        }

        private static void OnLoadChanged(IntPtr view, int loadEvent, IntPtr data)
        {
            Guard(() => Target<Action<IntPtr, int>>(data)?.Invoke(view, loadEvent));
        }

        private static int OnLoadFailed(IntPtr view, int loadEvent, IntPtr failingUri, IntPtr error, IntPtr data)
        {
            bool handled = false;
            Guard(() =>
            {
                // GError: { GQuark domain; gint code; gchar *message; }
                IntPtr message = error == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr(error, 8);
                handled = Target<Func<IntPtr, string, string, bool>>(data)?.Invoke(view,
                    GLib.Marshaller.Utf8PtrToString(failingUri), GLib.Marshaller.Utf8PtrToString(message)) ?? false;
            });
            return handled ? 1 : 0;
        }

        private static int OnDecidePolicy(IntPtr view, IntPtr decision, int decisionType, IntPtr data)
        {
            bool handled = false;
            Guard(() => handled = Target<Func<IntPtr, IntPtr, int, bool>>(data)?.Invoke(view, decision, decisionType) ?? false);
            return handled ? 1 : 0;
        }

        private static void OnDestroy(IntPtr widget, IntPtr data)
        {
            Guard(() => Target<Action<IntPtr>>(data)?.Invoke(widget));
        }

        private static void OnJavaScriptDone(IntPtr source, IntPtr result, IntPtr data)
        {
            string text = null;
            IntPtr value = webkit_web_view_evaluate_javascript_finish(source, result, out IntPtr error);
            if (value != IntPtr.Zero)
            {
                text = GLib.Marshaller.PtrToStringGFree(jsc_value_to_string(value));
                g_object_unref(value);
            }

            if (error != IntPtr.Zero)
                g_error_free(error);

            if (data == IntPtr.Zero)
                return;

            GCHandle handle = GCHandle.FromIntPtr(data);
            var done = handle.Target as Action<string>;
            handle.Free();
            Guard(() => done?.Invoke(text));
        }

        // An exception must not cross back into native code: log it as GTK# does for its own signal handlers.
        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                GLib.ExceptionManager.RaiseUnhandledException(ex, false);
            }
        }
    }
}
