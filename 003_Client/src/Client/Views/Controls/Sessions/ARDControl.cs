/*
 * Shows a remote screen held by a gtk-vnc display inside a session view. Setup reads host, port,
 * credentials and display style from the entry, builds the view, sends the view's mouse and keys
 * to the display, and routes the display's signals back to this control. Connect queues the open
 * on the GTK thread and blocks until a signal records an outcome in connectResult and sets
 * connectDone. PerformAfterConnect then sizes an unmanaged BGRX buffer to the remote screen. Each
 * framebuffer update copies the changed rectangle from the display's pixbuf into that buffer and
 * tells the renderer.
 */
using System;
using System.Threading;
using Client.Enums;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Renderers;
using Gdk;
using Gtk;

namespace Client.Views.Controls.Sessions
{
    // An Apple Remote Desktop (or VNC) session: gtk-vnc (stubs/GtkVnc) speaks the protocol and keeps the remote
    // screen; its pixels are copied to the session view's renderer, and the view's pointer and keys go back to it.
    public class ARDControl : Box
    {
        /// <summary>
        /// Setup uses this port when the entry has no VNC settings or its port is zero or less.
        /// </summary>
        public const int DefaultPort = 5900;

        private readonly GtkVnc.Display display = new GtkVnc.Display();
        private readonly ManualResetEventSlim connectDone = new ManualResetEventSlim(false);
        private UnmanagedMemoryBuffer buffer;
        private int bufferWidth;
        private int bufferHeight;
        /// <summary>
        /// The buttons held now, as RFB pointer-mask bits (1 left, 2 middle, 4 right); every
        /// pointer message carries them, so a drag keeps its button down.
        /// </summary>
        private int buttonMask;
        private string host;
        private int port;
        private string userName;
        private string password;
        /// <summary>
        /// Outcome of the current Connect: -1 while there is none, 0 connected, 1 authentication
        /// failed, 2 error, 3 disconnected, 5 cancelled. Fail writes it only while it is still -1,
        /// so the first outcome wins.
        /// </summary>
        private int connectResult = -1;

        public ARDControl() : base(Orientation.Vertical, 0)
        {
            this.CanFocus = true;
        }

        public DisplayStyle DisplayStyle { get; private set; } = DisplayStyle.Scale;

        public bool IsConnected { get; private set; }

        public SessionView SessionView { get; private set; }

        public bool Setup(Connection connection)
        {
            if (connection == null)
                return false;

            this.host = ConnectionTypeManager.GetHost(connection);
            if (string.IsNullOrEmpty(this.host))
                return false;

            // Example: a VNC port of 0, or no VNC settings at all, gives 5900; a port of 5901 is
            // kept.
            int configuredPort = connection.VNC?.Port ?? 0;
            this.port = configuredPort > 0 ? configuredPort : DefaultPort;
            this.userName = ConnectionTypeManager.GetHostUserName(connection);
            this.password = ConnectionTypeManager.GetHostPassword(connection);
            // Scrollbar only when VNC settings exist and have scaling turned off; an entry with no
            // VNC settings gets Scale.
            this.DisplayStyle = connection.VNC != null && !connection.VNC.Scaled ? DisplayStyle.Scrollbar : DisplayStyle.Scale;

            this.SessionView = new SessionView(RendererType.Cairo, this.DisplayStyle);
            this.PackStart(this.SessionView, true, true, 0);

            var rendererWidget = (Widget)this.SessionView.Renderer;
            // Positions arrive in view coordinates; SendPointer and SendScroll convert them to
            // remote ones through the renderer.
            rendererWidget.MotionNotifyEvent += (o, args) => this.SendPointer(args.Event.X, args.Event.Y);
            rendererWidget.ButtonPressEvent += (o, args) => this.SendButton(args.Event.Button, true, args.Event.X, args.Event.Y);
            rendererWidget.ButtonReleaseEvent += (o, args) => this.SendButton(args.Event.Button, false, args.Event.X, args.Event.Y);
            rendererWidget.ScrollEvent += (o, args) => this.SendScroll(args.Event.Direction, args.Event.X, args.Event.Y);
            // RetVal true marks the key as handled, so GTK does not also use it, for example Tab,
            // to move focus out of the view.
            rendererWidget.KeyPressEvent += (o, args) => { this.display.SendKey(args.Event.KeyValue, true); args.RetVal = true; };
            rendererWidget.KeyReleaseEvent += (o, args) => { this.display.SendKey(args.Event.KeyValue, false); args.RetVal = true; };

            this.display.AuthCredential += (o, args) =>
            {
                // The user name is set only when one is stored; the password is always answered,
                // empty when none is stored.
                if (!string.IsNullOrEmpty(this.userName))
                    this.display.SetUsername(this.userName);
                this.display.SetPassword(this.password ?? string.Empty);
            };
            this.display.Connected += (o, args) =>
            {
                this.IsConnected = true;
                // Setting 0 before Set lets the waiting Connect see success, and a later
                // Disconnected cannot replace it.
                this.connectResult = 0;
                this.connectDone.Set();
            };
            this.display.AuthFailure += (o, args) => this.Fail(1);
            this.display.Error += (o, args) => this.Fail(2);
            this.display.Disconnected += (o, args) =>
            {
                this.IsConnected = false;
                this.Fail(3);
            };
            this.display.DesktopResize += (o, args) => this.ResetSessionViewSize();
            this.display.FramebufferUpdate += this.OnFramebufferUpdate;
            return true;
        }

        // Opens the session and waits until it is up; 0 when connected, else an error code.
        public int Connect()
        {
            // Both are reset first, so an outcome from an earlier attempt cannot end this wait.
            this.connectDone.Reset();
            this.connectResult = -1;
            bool opened = false;
            // Open runs on the GTK thread while this thread only waits; called on the GTK thread
            // itself, the queued Open could only run after the 30-second wait ends.
            Gtk.Application.Invoke((o, args) => opened = this.display.Open(this.host, this.port));
            this.connectDone.Wait(TimeSpan.FromSeconds(30));
            // If Open returned true or Connected arrived, the recorded code is returned (-1 when
            // no signal came within 30 seconds); otherwise the result is 4.
            return opened || this.connectResult == 0 ? this.connectResult : 4;
        }

        public void Cancel()
        {
            // Records 5, unless an outcome came first, and releases a waiting Connect before the
            // close is queued on the GTK thread.
            this.Fail(5);
            Gtk.Application.Invoke((o, args) => this.display.Close());
        }

        public void Disconnect()
        {
            if (this.display.IsOpen)
                this.display.Close();

            this.IsConnected = false;
        }

        public Pixbuf GetThumbnail(int width, int height) => this.SessionView?.Renderer?.GetThumbnail(width, height);

        // After the session is up: the buffer for the remote screen, and the keyboard for the view.
        public void PerformAfterConnect()
        {
            this.ResetSessionViewSize();
            ((Widget)this.SessionView?.Renderer)?.GrabFocus();
        }

        public void ResetSessionViewSize()
        {
            int width = this.display.RemoteWidth, height = this.display.RemoteHeight;
            // Nothing is done before the remote size is known or before Setup has created the
            // view.
            if (width <= 0 || height <= 0 || this.SessionView == null)
                return;

            // The buffer is rebuilt only when the size changes, at 4 bytes per pixel, so 1920 ×
            // 1080 takes 8,294,400 bytes.
            if (width != this.bufferWidth || height != this.bufferHeight)
            {
                this.buffer?.Dispose();
                this.buffer = UnmanagedMemoryBuffer.NewInstance(width * height * 4);
                this.bufferWidth = width;
                this.bufferHeight = height;
                this.SessionView.Renderer.Initialize(this.buffer, width, height);
            }

            if (this.DisplayStyle == DisplayStyle.Scrollbar)
                this.SessionView.SetSize(width, height);

            this.CopyRegion(0, 0, width, height);
        }

        protected override void OnDestroyed()
        {
            this.Disconnect();
            this.buffer?.Dispose();
            base.OnDestroyed();
        }

        private void Fail(int code)
        {
            if (this.connectResult < 0)
                this.connectResult = code;
            this.connectDone.Set();
        }

        private void OnFramebufferUpdate(object sender, EventArgs args)
        {
            // gtk-vnc's update signal carries x, y, width and height as its first four values;
            // with fewer, nothing is copied.
            var values = ((GLib.SignalArgs)args).Args;
            if (values.Length < 4)
                return;

            this.CopyRegion((int)values[0], (int)values[1], (int)values[2], (int)values[3]);
        }

        // Copies a part of gtk-vnc's screen to the renderer's buffer (Cairo RGB24: blue, green, red, unused).
        private unsafe void CopyRegion(int x, int y, int width, int height)
        {
            if (this.buffer == null)
                return;

            using (Pixbuf screen = this.display.GetPixbuf())
            {
                // A pixbuf of another size means the remote screen was resized and the buffer not
                // yet rebuilt; the DesktopResize handler rebuilds it and copies the whole screen.
                if (screen == null || screen.Width != this.bufferWidth || screen.Height != this.bufferHeight)
                    return;

                // Clamping on a 1920-wide buffer: x 1900 with width 40 gives columns 1900 to 1919;
                // a negative x or y starts at 0.
                int right = Math.Min(x + width, this.bufferWidth), bottom = Math.Min(y + height, this.bufferHeight);
                // The pixbuf may have 3 or 4 channels and padded rows, so source steps use
                // NChannels and Rowstride, while target rows are exactly bufferWidth × 4 bytes.
                int channels = screen.NChannels, stride = screen.Rowstride;
                lock (this.buffer.Lock)
                {
                    byte* source = (byte*)screen.Pixels;
                    byte* target = (byte*)this.buffer.Handle;
                    for (int row = Math.Max(0, y); row < bottom; row++)
                    {
                        byte* s = source + row * stride + Math.Max(0, x) * channels;
                        byte* t = target + (row * this.bufferWidth + Math.Max(0, x)) * 4;
                        for (int column = Math.Max(0, x); column < right; column++, s += channels, t += 4)
                        {
                            // Red and blue swap places: the pixbuf is R, G, B and possibly A, the
                            // target is B, G, R, and the fourth byte is set to 255.
                            t[0] = s[2];
                            t[1] = s[1];
                            t[2] = s[0];
                            t[3] = 255;
                        }
                    }
                }
            }

            this.SessionView.Renderer.RegionUpdated(new Gdk.Rectangle(x, y, width, height));
        }

        private void SendPointer(double x, double y)
        {
            var (remoteX, remoteY) = this.SessionView.Renderer.ScaleInput((int)x, (int)y);
            this.display.SendPointer(remoteX, remoteY, this.buttonMask);
        }

        private void SendButton(uint button, bool pressed, double x, double y)
        {
            // Buttons 1, 2 and 3 map to mask bits 1, 2 and 4; any other button maps to 0, so only
            // the position is sent.
            int bit = button == 1 ? 1 : button == 2 ? 2 : button == 3 ? 4 : 0;
            this.buttonMask = pressed ? this.buttonMask | bit : this.buttonMask & ~bit;
            this.SendPointer(x, y);
            // A click also takes keyboard focus, so later keys go to the remote screen.
            if (pressed)
                ((Widget)this.SessionView.Renderer).GrabFocus();
        }

        private void SendScroll(ScrollDirection direction, double x, double y)
        {
            // Wheel up and down are RFB bits 8 and 16; smooth and sideways scrolling send nothing.
            int bit = direction == ScrollDirection.Up ? 8 : direction == ScrollDirection.Down ? 16 : 0;
            if (bit == 0)
                return;

            var (remoteX, remoteY) = this.SessionView.Renderer.ScaleInput((int)x, (int)y);
            // A press and then a release of the wheel bit make one wheel step, and any held
            // buttons stay in the mask.
            this.display.SendPointer(remoteX, remoteY, this.buttonMask | bit);
            this.display.SendPointer(remoteX, remoteY, this.buttonMask);
        }
    }
}
