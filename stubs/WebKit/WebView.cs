// Thin C# class for WebKitGTK's web view (WebKitWebView, Debian package libwebkit2gtk-4.0-37), which has no C#
// binding in Debian. Only the members the program calls; each goes to libwebkit2gtk-4.0 through P/Invoke, so the
// real browser engine runs.
using System;
using System.Runtime.InteropServices;

namespace WebKit
{
    public class WebView : Gtk.Container
    {
        private const string Lib = "libwebkit2gtk-4.0.so.37";

        [DllImport(Lib)] private static extern IntPtr webkit_web_view_new();
        [DllImport(Lib)] private static extern IntPtr webkit_web_view_get_type();
        [DllImport(Lib)] private static extern void webkit_web_view_load_uri(IntPtr view, IntPtr uri);
        [DllImport(Lib)] private static extern void webkit_web_view_load_html(IntPtr view, IntPtr content, IntPtr baseUri);
        [DllImport(Lib)] private static extern void webkit_web_view_reload(IntPtr view);
        [DllImport(Lib)] private static extern void webkit_web_view_reload_bypass_cache(IntPtr view);
        [DllImport(Lib)] private static extern void webkit_web_view_stop_loading(IntPtr view);
        [DllImport(Lib)] private static extern IntPtr webkit_web_view_get_uri(IntPtr view);
        [DllImport(Lib)] private static extern void webkit_web_view_run_javascript(IntPtr view, IntPtr script, IntPtr cancellable, IntPtr callback, IntPtr userData);
        [DllImport(Lib)] private static extern IntPtr webkit_web_view_get_context(IntPtr view);
        [DllImport(Lib)] private static extern IntPtr webkit_web_context_get_cookie_manager(IntPtr context);
        [DllImport(Lib)] private static extern void webkit_cookie_manager_set_persistent_storage(IntPtr manager, IntPtr fileName, int storage);

        public WebView() : base(webkit_web_view_new())
        {
        }

        public WebView(IntPtr raw) : base(raw)
        {
        }

        public static new GLib.GType GType => new GLib.GType(webkit_web_view_get_type());

        public string Uri => GLib.Marshaller.Utf8PtrToString(webkit_web_view_get_uri(this.Handle));

        // A page starts, commits or finishes loading (the WebKitLoadEvent in Args[0], see LoadEvent).
        public event EventHandler LoadChanged
        {
            add => this.AddSignalHandler("load-changed", value, typeof(GLib.SignalArgs));
            remove => this.RemoveSignalHandler("load-changed", value);
        }

        public void LoadHtml(string content, string baseUri)
        {
            // Null content is sent as an empty page, whereas webkit_web_view_load_html itself
            // rejects NULL content with a critical warning and leaves the view unchanged.
            IntPtr nativeContent = GLib.Marshaller.StringToPtrGStrdup(content ?? string.Empty);
            IntPtr nativeBase = baseUri == null ? IntPtr.Zero : GLib.Marshaller.StringToPtrGStrdup(baseUri);
            try
            {
                webkit_web_view_load_html(this.Handle, nativeContent, nativeBase);
            }
            finally
            {
                GLib.Marshaller.Free(nativeContent);
                GLib.Marshaller.Free(nativeBase);
            }
        }

        public void LoadUri(string uri)
        {
            // A null uri loads about:blank in this class, whereas webkit_web_view_load_uri itself
            // rejects a NULL uri with a critical warning and loads nothing.
            IntPtr native = GLib.Marshaller.StringToPtrGStrdup(uri ?? "about:blank");
            try
            {
                webkit_web_view_load_uri(this.Handle, native);
            }
            finally
            {
                GLib.Marshaller.Free(native);
            }
        }

        public void Reload(bool bypassCache)
        {
            if (bypassCache)
                webkit_web_view_reload_bypass_cache(this.Handle);
            else
                webkit_web_view_reload(this.Handle);
        }

        // Runs a script in the page, without waiting for its result.
        public void RunJavaScript(string script)
        {
            IntPtr native = GLib.Marshaller.StringToPtrGStrdup(script ?? string.Empty);
            try
            {
                webkit_web_view_run_javascript(this.Handle, native, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
            finally
            {
                GLib.Marshaller.Free(native);
            }
        }

        // Keeps the cookies of the view's context in an SQLite file, so sign-ins survive restarts.
        public void SetPersistentCookies(string fileName)
        {
            IntPtr manager = webkit_web_context_get_cookie_manager(webkit_web_view_get_context(this.Handle));
            IntPtr native = GLib.Marshaller.StringToPtrGStrdup(fileName);
            try
            {
                webkit_cookie_manager_set_persistent_storage(manager, native, 1);
            }
            finally
            {
                GLib.Marshaller.Free(native);
            }
        }

        public void StopLoading() => webkit_web_view_stop_loading(this.Handle);
    }
}
