/*
 * Thumbnail tile for one embedded connection: a stack that shows either a still image or a live
 * view, plus a start/stop button. LivePreview asks the controller to detach and refreshes the
 * thumbnail overview. Attach adds the given widget to the stack as liveView and shows it, and
 * CancelLivePreview drops that widget and re-attaches the controller. HasDetachedControl records
 * which state the tile is in, and that state decides what the button does and which icon it shows.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Controls
{
    public class ThumbnailView : FlowBoxChild
    {
        [Builder.Object]
        private readonly Gtk.Label title;

        [Builder.Object]
        private readonly Gtk.Image image;

        [Builder.Object]
        private readonly Gtk.Button butStartStop;

        [Builder.Object]
        private readonly Gtk.Image imgStartStop;

        [Builder.Object]
        private readonly Gtk.Stack stack;

        public ThumbnailView(ThumbnailInfo info) : this(info, BuilderHelper.CreateBuilder("Views.Controls.ThumbnailView"))
        {
        }

        private ThumbnailView(ThumbnailInfo info, Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);

            Controller = info.Controller;
            this.image.Pixbuf = info.Image;
            this.title.Text = info.Controller.Connection.Name;

            // The button is visible only for views that support live display.
            this.butStartStop.Visible = Controller.CanLiveDisplay;
            this.imgStartStop.Pixbuf = ImageResources.RibbonTVPlaySmall;
        }

        public bool HasDetachedControl { get; private set; }

        public IEmbeddedView Controller { get; }

        public void Attach(Gtk.Widget detachedView)
        {
            stack.AddNamed(detachedView, "liveView");

            this.stack.SetVisibleChildFull("liveView", StackTransitionType.None);
            HasDetachedControl = true;
            this.imgStartStop.Pixbuf = ImageResources.RibbonTVStopSmall;
        }

        public void CancelLivePreview()
        {
            // Removes whichever page is currently visible, so it expects the live view added by
            // Attach to be the one shown.
            this.stack.Remove(this.stack.VisibleChild);
            this.Controller.Attach();
            HasDetachedControl = false;
            this.imgStartStop.Pixbuf = ImageResources.RibbonTVPlaySmall;
        }

        public void LivePreview()
        {
            this.Controller.RequestDetach();
            EmbeddedViewManager.ThumbnailOverview?.RefreshThumbnails();
        }

        public void UpdateImage(Gdk.Pixbuf img)
        {
            this.image.Pixbuf = img;
        }

        private void OnStartStop(object sender, System.EventArgs args)
        {
            if (HasDetachedControl)
            {
                CancelLivePreview();
                return;
            }

            LivePreview();
        }
    }
}
