/*
 * Frame that hosts a session renderer chosen by type, either directly or inside a ScrolledWindow,
 * depending on the display style. scrolledView is set only while the style is Scrollbar. SetSize,
 * ScaleInput and SwitchDisplayStyle rely on that pairing: the renderer gets an explicit size, and
 * input coordinates are translated through the scrolled window, only in that mode.
 */
using Gtk;
using Client.Enums;
using Daldevel.RemoteDesktopManager.Renderers;

namespace Client.Views.Controls
{
    public class SessionView : Frame
    {
        private ScrolledWindow scrolledView;

        private DisplayStyle displayStyle;

        public IRenderer Renderer { get; }

        public SessionView(RendererType type, DisplayStyle style)
        {
            this.displayStyle = style;
            this.Renderer = CreateRenderer(type);

            if (style == DisplayStyle.Scrollbar)
            {
                this.scrolledView = new ScrolledWindow();
                this.scrolledView.Add(this.Renderer as Widget);
                this.scrolledView.OverlayScrolling = true;
                this.scrolledView.Hexpand = true;
                this.scrolledView.Vexpand = true;
                this.Add(this.scrolledView);
            }
            else
            {
                this.Add(this.Renderer as Widget);
            }

            this.ShowAll();
        }

        /// <summary>
        /// Maps a point from this view's coordinates to the session's. In scrollbar mode it first
        /// translates the point into the renderer widget's own coordinates, which takes the scroll
        /// offset into account, and then lets the renderer scale it.
        /// </summary>
        public (int, int) ScaleInput(int x, int y)
        {
            var xPos = x;
            var yPos = y;

            if (displayStyle == DisplayStyle.Scrollbar)
            {
                var frame = this.Renderer as Widget;
                this.scrolledView.TranslateCoordinates(frame, x, y, out xPos, out yPos);
            }

            return this.Renderer.ScaleInput(xPos, yPos);
        }

        public void SetSize(int width, int height)
        {
            // Without a scrolled window the renderer fills the frame, so an explicit size request
            // applies only in scrollbar mode.
            if (this.scrolledView == null)
            {
                return;
            }

            (Renderer as Widget)?.SetSizeRequest(width, height);
        }

        public void SwitchDisplayStyle(DisplayStyle style)
        {
            if (style != displayStyle)
            {
                if (style == DisplayStyle.Scrollbar)
                {
                    // The renderer must be taken off its current parent before it is added to the
                    // new one, because a GTK widget can have only one parent.
                    this.Remove(this.Renderer as Widget);

                    this.scrolledView = new ScrolledWindow();
                    this.scrolledView.Add(this.Renderer as Widget);
                    this.scrolledView.OverlayScrolling = true;
                    this.scrolledView.Hexpand = true;
                    this.scrolledView.Vexpand = true;
                    this.Add(this.scrolledView);
                }
                else
                {
                    this.scrolledView.Remove(this.Renderer as Widget);
                    this.Remove(this.scrolledView);
                    this.scrolledView = null;
                    this.Add(this.Renderer as Widget);
                }

                this.displayStyle = style;
            }

            // Runs even when the style is unchanged, so newly created containers are always shown.
            this.ShowAll();
        }

        private IRenderer CreateRenderer(RendererType type)
        {
            switch (type)
            {
                case RendererType.Cairo:
                    return new CairoRenderer();

                case RendererType.OpenGL:
                    return new OpenGLRenderer();
            }

            // Any other renderer type gives null.
            return null;
        }
    }
}
