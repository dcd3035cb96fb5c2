// Thin C# class for gtk-vnc's VNC viewer widget (VncDisplay, Debian package libgtk-vnc-2.0-0), which has no C#
// binding in Debian. Only the members the program calls; each goes to libgtk-vnc-2.0 through P/Invoke, so the real
// viewer (VNC and Apple Remote Desktop authentication included) runs.
using System;
using System.Runtime.InteropServices;

namespace GtkVnc
{
    public class Display : Gtk.DrawingArea
    {
        private const string Lib = "libgtk-vnc-2.0.so.0";

        // VncDisplayCredential
        private const int CredentialPassword = 0;
        private const int CredentialUsername = 1;

        [DllImport(Lib)] private static extern IntPtr vnc_display_new();
        [DllImport(Lib)] private static extern IntPtr vnc_display_get_type();
        [DllImport(Lib)] private static extern bool vnc_display_open_host(IntPtr display, IntPtr host, IntPtr port);
        [DllImport(Lib)] private static extern bool vnc_display_is_open(IntPtr display);
        [DllImport(Lib)] private static extern void vnc_display_close(IntPtr display);
        [DllImport(Lib)] private static extern bool vnc_display_set_credential(IntPtr display, int type, IntPtr data);
        [DllImport(Lib)] private static extern bool vnc_display_set_scaling(IntPtr display, bool enable);
        [DllImport(Lib)] private static extern void vnc_display_set_read_only(IntPtr display, bool enable);
        [DllImport(Lib)] private static extern void vnc_display_set_pointer_local(IntPtr display, bool enable);
        [DllImport(Lib)] private static extern void vnc_display_set_shared_flag(IntPtr display, bool shared);
        [DllImport(Lib)] private static extern IntPtr vnc_display_get_pixbuf(IntPtr display);
        [DllImport(Lib)] private static extern int vnc_display_get_width(IntPtr display);
        [DllImport(Lib)] private static extern int vnc_display_get_height(IntPtr display);
        [DllImport(Lib)] private static extern void vnc_display_send_keys(IntPtr display, uint[] keyvals, int count);
        [DllImport(Lib)] private static extern void vnc_display_send_keys_ex(IntPtr display, uint[] keyvals, int count, int kind);
        [DllImport(Lib)] private static extern void vnc_display_send_pointer(IntPtr display, int x, int y, int buttonMask);
        [DllImport(Lib)] private static extern IntPtr vnc_display_get_connection(IntPtr display);
        [DllImport("libgobject-2.0.so.0")] private static extern ulong g_signal_connect_data(IntPtr instance, string signal, CredentialHandler handler, IntPtr data, IntPtr destroyData, int flags);

        // "vnc-auth-credential" hands a GValueArray that gtk-vnc owns: GTK#'s generic marshalling wraps it in a
        // GLib.ValueArray that frees it (the program then ends with SIGSEGV), so this signal is connected natively.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void CredentialHandler(IntPtr display, IntPtr credentials, IntPtr data);

        private CredentialHandler credentialHandler;
        private EventHandler authCredential;

        // The display's VncConnection: the screen updates are its signal, not the display's.
        private VncConnection connection;

        private VncConnection Connection => this.connection ?? (this.connection = new VncConnection(vnc_display_get_connection(this.Handle)));

        private sealed class VncConnection : GLib.Object
        {
            public VncConnection(IntPtr raw) : base(raw)
            {
            }

            public void AddHandler(string name, EventHandler handler) => this.AddSignalHandler(name, handler, typeof(GLib.SignalArgs));

            public void RemoveHandler(string name, EventHandler handler) => this.RemoveSignalHandler(name, handler);
        }

        public Display() : base(vnc_display_new())
        {
        }

        public Display(IntPtr raw) : base(raw)
        {
        }

        public static new GLib.GType GType => new GLib.GType(vnc_display_get_type());

        public bool IsOpen => vnc_display_is_open(this.Handle);

        public int RemoteHeight => vnc_display_get_height(this.Handle);

        public int RemoteWidth => vnc_display_get_width(this.Handle);

        public bool PointerLocal
        {
            set => vnc_display_set_pointer_local(this.Handle, value);
        }

        public bool ReadOnly
        {
            set => vnc_display_set_read_only(this.Handle, value);
        }

        public bool Scaling
        {
            set => vnc_display_set_scaling(this.Handle, value);
        }

        public bool Shared
        {
            set => vnc_display_set_shared_flag(this.Handle, value);
        }

        // The server asks for credentials.
        public event EventHandler AuthCredential
        {
            add
            {
                if (this.credentialHandler == null)
                {
                    this.credentialHandler = (display, credentials, data) => this.authCredential?.Invoke(this, EventArgs.Empty);
                    g_signal_connect_data(this.Handle, "vnc-auth-credential", this.credentialHandler, IntPtr.Zero, IntPtr.Zero, 0);
                }

                this.authCredential += value;
            }

            remove => this.authCredential -= value;
        }

        // The server refused the credentials (its message in Args[0]).
        public event EventHandler AuthFailure
        {
            add => this.AddSignalHandler("vnc-auth-failure", value, typeof(GLib.SignalArgs));
            remove => this.RemoveSignalHandler("vnc-auth-failure", value);
        }

        // A part of the remote screen changed (x, y, width, height in Args[0..3]).
        public event EventHandler FramebufferUpdate
        {
            add => this.Connection.AddHandler("vnc-framebuffer-update", value);
            remove => this.Connection.RemoveHandler("vnc-framebuffer-update", value);
        }

        // The remote screen changed size (width, height in Args[0..1]).
        public event EventHandler DesktopResize
        {
            add => this.AddSignalHandler("vnc-desktop-resize", value, typeof(GLib.SignalArgs));
            remove => this.RemoveSignalHandler("vnc-desktop-resize", value);
        }

        public event EventHandler Connected
        {
            add => this.AddSignalHandler("vnc-initialized", value, typeof(GLib.SignalArgs));
            remove => this.RemoveSignalHandler("vnc-initialized", value);
        }

        public event EventHandler Disconnected
        {
            add => this.AddSignalHandler("vnc-disconnected", value, typeof(GLib.SignalArgs));
            remove => this.RemoveSignalHandler("vnc-disconnected", value);
        }

        // Something went wrong on the connection (the message in Args[0]).
        public event EventHandler Error
        {
            add => this.AddSignalHandler("vnc-error", value, typeof(GLib.SignalArgs));
            remove => this.RemoveSignalHandler("vnc-error", value);
        }

        public void Close() => vnc_display_close(this.Handle);

        // A copy of the remote screen; null before the connection is up.
        public Gdk.Pixbuf GetPixbuf()
        {
            IntPtr pixbuf = vnc_display_get_pixbuf(this.Handle);
            return pixbuf == IntPtr.Zero ? null : GLib.Object.GetObject(pixbuf, true) as Gdk.Pixbuf;
        }

        public bool Open(string host, int port)
        {
            IntPtr nativeHost = GLib.Marshaller.StringToPtrGStrdup(host);
            IntPtr nativePort = GLib.Marshaller.StringToPtrGStrdup(port.ToString(System.Globalization.CultureInfo.InvariantCulture));
            try
            {
                return vnc_display_open_host(this.Handle, nativeHost, nativePort);
            }
            finally
            {
                GLib.Marshaller.Free(nativeHost);
                GLib.Marshaller.Free(nativePort);
            }
        }

        // Sends a key combination (GDK key values, pressed in order and released in reverse).
        public void SendKeys(params uint[] keyvals)
        {
            if (keyvals != null && keyvals.Length > 0)
                vnc_display_send_keys(this.Handle, keyvals, keyvals.Length);
        }

        // A key pressed (true) or released (false), as a GDK key value.
        public void SendKey(uint keyval, bool pressed) => vnc_display_send_keys_ex(this.Handle, new[] { keyval }, 1, pressed ? 1 : 2);

        // The pointer at (x, y) of the remote screen with the buttons of the mask down (bit 0 = left, 1 = middle, 2 = right, 3/4 = wheel).
        public void SendPointer(int x, int y, int buttonMask) => vnc_display_send_pointer(this.Handle, x, y, buttonMask);

        public bool SetPassword(string password) => SetCredential(CredentialPassword, password);

        public bool SetUsername(string userName) => SetCredential(CredentialUsername, userName);

        private bool SetCredential(int type, string value)
        {
            IntPtr data = GLib.Marshaller.StringToPtrGStrdup(value ?? string.Empty);
            try
            {
                return vnc_display_set_credential(this.Handle, type, data);
            }
            finally
            {
                GLib.Marshaller.Free(data);
            }
        }
    }
}
