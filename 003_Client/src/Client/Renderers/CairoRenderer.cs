/*
 * Paints a remote screen held in a shared pixel buffer into a GTK drawing area, and turns widget
 * coordinates back into screen coordinates for input. Initialize hands over the buffer and its
 * size. The session then calls RegionUpdated for each changed area, which queues a redraw that
 * OnDrawn paints under the buffer's lock. ScaleX and ScaleY supply the one scale used for drawing,
 * damage areas and input. They come from Zoom or, at Zoom 0, from the widget's allocation.
 */
using System;
using System.Runtime.InteropServices;
using Daldevel.NativeSessions;
using Gdk;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Renderers
{
    // Draws a remote screen from its memory buffer with Cairo, scaled to the widget (Zoom 0) or at a fixed zoom.
    public class CairoRenderer : DrawingArea, IRenderer
    {
        /// <summary>
        /// GDK call that copies an area of a Cairo surface into a new pixbuf, used for thumbnails.
        /// </summary>
        [DllImport("libgdk-3.so.0")] private static extern IntPtr gdk_pixbuf_get_from_surface(IntPtr surface, int x, int y, int width, int height);

        /// <summary>
        /// Zero until Initialize; while either size is zero, OnDrawn paints black and ToPixbuf
        /// gives null.
        /// </summary>
        private int surfaceWidth;
        private int surfaceHeight;

        public CairoRenderer()
        {
            this.CanFocus = true;
            // Without these masks the widget would get no mouse, scroll or key events to pass to
            // the session; CanFocus lets it take the keyboard.
            this.AddEvents((int)(EventMask.ButtonPressMask | EventMask.ButtonReleaseMask | EventMask.PointerMotionMask | EventMask.ScrollMask | EventMask.KeyPressMask | EventMask.KeyReleaseMask));
        }

        public IMemoryBuffer MemoryBuffer { get; private set; }

        // 0 scales the screen to the widget; otherwise the factor (1 = actual size).
        public float Zoom { get; set; }

        /// <summary>
        /// The buffer must hold at least width × height × 4 bytes, matching the stride used in
        /// OnDrawn. Zoom must be set before this call to take effect here: 1280×800 at Zoom 0.5
        /// requests 640×400, while Zoom 0 requests no size.
        /// </summary>
        public void Initialize(IMemoryBuffer memoryBuffer, int width, int height)
        {
            this.MemoryBuffer = memoryBuffer;
            this.surfaceWidth = width;
            this.surfaceHeight = height;
            if (this.Zoom > 0)
                this.SetSizeRequest((int)(width * this.Zoom), (int)(height * this.Zoom));

            this.QueueDraw();
        }

        /// <summary>
        /// Rounds outwards and adds a pixel so partly covered widget pixels are redrawn. At scale
        /// 0.5, X=3 and Width=5 give x=1 and width ceil(2.5)+1=4.
        /// </summary>
        public void RegionUpdated(Rectangle rect)
        {
            double scaleX = this.ScaleX, scaleY = this.ScaleY;
            this.QueueDrawArea((int)Math.Floor(rect.X * scaleX), (int)Math.Floor(rect.Y * scaleY), (int)Math.Ceiling(rect.Width * scaleX) + 1, (int)Math.Ceiling(rect.Height * scaleY) + 1);
        }

        // Widget coordinates to remote screen coordinates.
        public (int, int) ScaleInput(int x, int y)
        {
            // At scale 0.5, widget point (100,50) maps to screen point (200,100).
            return ((int)(x / this.ScaleX), (int)(y / this.ScaleY));
        }

        public Pixbuf GetThumbnail(int width, int height)
        {
            Pixbuf screen = this.ToPixbuf();
            if (screen == null)
                return null;

            // Keeps the aspect ratio. A 1280×800 screen into 160×160 gives ratio min(0.125,
            // 0.2)=0.125, so the thumbnail is 160×100; Math.Max keeps each side at least 1.
            double ratio = Math.Min((double)width / screen.Width, (double)height / screen.Height);
            Pixbuf thumbnail = screen.ScaleSimple(Math.Max(1, (int)(screen.Width * ratio)), Math.Max(1, (int)(screen.Height * ratio)), InterpType.Bilinear);
            screen.Dispose();
            return thumbnail;
        }

        protected override bool OnDrawn(Cairo.Context cr)
        {
            IMemoryBuffer buffer = this.MemoryBuffer;
            if (buffer == null || buffer.Handle == IntPtr.Zero || this.surfaceWidth <= 0 || this.surfaceHeight <= 0)
            {
                cr.SetSourceRGB(0, 0, 0);
                cr.Paint();
                return true;
            }

            // Held while Cairo reads the pixels, so a writer that also takes Lock, such as
            // UnmanagedMemoryBuffer.Dispose, waits.
            lock (buffer.Lock)
            {
                // Wraps the existing memory rather than copying it, with 4 bytes per pixel as the
                // stride.
                using (var surface = new Cairo.ImageSurface(buffer.Handle, Cairo.Format.Rgb24, this.surfaceWidth, this.surfaceHeight, this.surfaceWidth * 4))
                {
                    // Scale is applied before the source is set, so the surface is drawn stretched
                    // to the widget.
                    cr.Scale(this.ScaleX, this.ScaleY);
                    cr.SetSourceSurface(surface, 0, 0);
                    cr.Paint();
                }
            }

            return true;
        }

        /// <summary>
        /// At Zoom 0 with a 960-wide allocation and a 1920-wide surface this is 0.5.
        /// </summary>
        private double ScaleX => this.Zoom > 0 ? this.Zoom : this.surfaceWidth > 0 ? (double)Math.Max(1, this.Allocation.Width) / this.surfaceWidth : 1;

        private double ScaleY => this.Zoom > 0 ? this.Zoom : this.surfaceHeight > 0 ? (double)Math.Max(1, this.Allocation.Height) / this.surfaceHeight : 1;

        private Pixbuf ToPixbuf()
        {
            IMemoryBuffer buffer = this.MemoryBuffer;
            if (buffer == null || buffer.Handle == IntPtr.Zero || this.surfaceWidth <= 0 || this.surfaceHeight <= 0)
                return null;

            lock (buffer.Lock)
            {
                using (var surface = new Cairo.ImageSurface(buffer.Handle, Cairo.Format.Rgb24, this.surfaceWidth, this.surfaceHeight, this.surfaceWidth * 4))
                    return GLib.Object.GetObject(gdk_pixbuf_get_from_surface(surface.Handle, 0, 0, this.surfaceWidth, this.surfaceHeight), true) as Pixbuf;
            }
        }
    }

    // Stands in for the OpenGL renderer of the native session library: GTK 3 composites its windows with OpenGL
    // where the display allows it, so the screen is drawn the Cairo way.
    public class OpenGLRenderer : CairoRenderer
    {
    }
}
