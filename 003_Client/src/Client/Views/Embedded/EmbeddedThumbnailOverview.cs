/*
 * Keeps a flow box of thumbnail views in step with ThumbnailManager's list of opened sessions.
 * While the overview exists, thumbnail capture is on. It refreshes when a session opens or closes,
 * and every two seconds while it is visible. On destroy it undoes all of that and ends live
 * previews. Each refresh drops views of sessions no longer listed, adds new ones, updates
 * pictures, and moves a session into its thumbnail when the session asks to be detached.
 */
using System.Collections.Generic;
using System.Linq;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Embedded
{
    // The opened sessions as thumbnails, in a tab of the main window; a thumbnail can show its session live.
    public class EmbeddedThumbnailOverview : ScrolledWindow
    {
        private const int ThumbnailWidth = 320;
        private const int ThumbnailHeight = 200;

        private readonly FlowBox flowBox = new FlowBox();
        /// <summary>
        /// One thumbnail view per session controller; a refresh finds a thumbnail's view through
        /// this key.
        /// </summary>
        private readonly Dictionary<IEmbeddedView, ThumbnailView> views = new Dictionary<IEmbeddedView, ThumbnailView>();
        private readonly uint refreshSource;

        public EmbeddedThumbnailOverview()
        {
            this.Add(this.flowBox);
            ThumbnailManager.CaptureThumbnails = true;
            ThumbnailManager.OnOpened += this.OnViewsChanged;
            ThumbnailManager.OnClosed += this.OnViewsChanged;
            this.refreshSource = GLib.Timeout.Add(2000, () =>
            {
                if (EmbeddedViewManager.IsThumbnailOverviewVisible)
                    this.RefreshThumbnails();
                // Returning true keeps the 2000 ms timer running until OnDestroyed removes it.
                return true;
            });
            this.RefreshThumbnails();
        }

        public void RefreshThumbnails()
        {
            var infos = ThumbnailManager.GetThumbnails(ThumbnailWidth, ThumbnailHeight).Where(i => i != null).ToArray();

            // ToList comes first, because the loop removes entries from the dictionary it would
            // otherwise be enumerating.
            foreach (IEmbeddedView gone in this.views.Keys.Where(v => infos.All(i => i.Controller != v)).ToList())
            {
                this.flowBox.Remove(this.views[gone]);
                this.views[gone].Destroy();
                this.views.Remove(gone);
            }

            foreach (var info in infos)
            {
                if (!this.views.TryGetValue(info.Controller, out ThumbnailView view))
                {
                    view = new ThumbnailView(info);
                    this.views[info.Controller] = view;
                    this.flowBox.Add(view);
                }
                else if (info.Image != null)
                {
                    view.UpdateImage(info.Image);
                }

                // HasDetachedControl keeps a session from being detached twice.
                if (info.Controller.IsDetachRequested && !view.HasDetachedControl)
                    view.Attach(info.Controller.Detach());
            }

            this.ShowAll();
        }

        protected override void OnDestroyed()
        {
            GLib.Source.Remove(this.refreshSource);
            ThumbnailManager.OnOpened -= this.OnViewsChanged;
            ThumbnailManager.OnClosed -= this.OnViewsChanged;
            ThumbnailManager.CaptureThumbnails = false;
            foreach (ThumbnailView view in this.views.Values.Where(v => v.HasDetachedControl))
                view.CancelLivePreview();
            base.OnDestroyed();
        }

        private void OnViewsChanged(IEmbeddedView view) => this.RefreshThumbnails();
    }
}
