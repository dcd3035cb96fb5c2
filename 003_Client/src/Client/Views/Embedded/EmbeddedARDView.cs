/*
 * Embeds an ARD session control, created in Setup, and connects it through the base class's
 * asynchronous path. OnConnect stores the control's connect status on the worker thread, and
 * OnConnectCompleted accepts only a status of 0. Detach and Attach move the control out of and
 * back into the view, switching its display style each way.
 */
using System;
using RDPIPCProxies.O365;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Client.Views.Controls.Sessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client.Views.Embedded
{
    public class EmbeddedARDView : BaseEmbeddedView
    {
        private ARDControl control;
        /// <summary>
        /// Starts at a non-zero value, so a connect that never sets it counts as failed.
        /// </summary>
        private int status = Int32.MaxValue;

        public EmbeddedARDView(EmbeddedConnectionResult result) : base(result)
        {
        }

        public override bool CanLiveDisplay => true;
        public override bool Connected => control?.IsConnected == true;
        protected override bool UseAsyncConnect => true;

        public override void Attach()
        {
            // Restores the display style saved in Setup, which Detach had replaced with Scale.
            control.SessionView.SwitchDisplayStyle(DisplayStyle);
            control.ResetSessionViewSize();
            control.SizeAllocate(new Rectangle(0, 0, Allocation.Width, Allocation.Height));
            Add(control);
            IsDetached = false;
            RefreshSize();
        }

        /// <summary>
        /// Returns true without connecting. The real connect runs in OnConnect because
        /// UseAsyncConnect is true.
        /// </summary>
        public override bool Connect()
        {
            return true;
        }

        public override Widget Detach()
        {
            control.SessionView.SetSize(-1, -1);
            control.SessionView.SwitchDisplayStyle(Enums.DisplayStyle.Scale);
            Remove(control);
            IsDetachRequested = false;
            IsDetached = true;
            return control;
        }

        public override void Disconnect()
        {
            // The base cancels an in-flight connect before the control itself disconnects.
            base.Disconnect();
            control.Disconnect();
        }

        public override void FocusContent()
        {
            control.GrabFocus();
        }

        public override ThumbnailInfo GetThumbnail(int width, int height)
        {
            // A detached control, or one with a detach requested, is not drawn into a thumbnail; a
            // placeholder flagged true is returned instead.
            if (IsDetached || IsDetachRequested)
                return new ThumbnailInfo(this, true);
            var pixbuf = control.GetThumbnail(width, height);
            return new ThumbnailInfo(this, pixbuf);
        }

        public override bool Setup(Connection connection, OpenConnectionMode mode)
        {
            // Setup must run before any member that uses control.
            control = new ARDControl();
            var result = control.Setup(connection);
            DisplayStyle = control.DisplayStyle;
            return result;
        }

        protected override void CancelConnect()
        {
            control.Cancel();
        }

        protected override void OnConnect()
        {
            status = control.Connect();
        }

        protected override bool OnConnectCompleted()
        {
            if (status != 0)
                return false;
            control.PerformAfterConnect();
            RefreshSize();
            FocusContent();
            return true;
        }

        protected override void OnShown()
        {
            base.OnShown();
            Add(control);
            ShowAll();
        }
    }
}
