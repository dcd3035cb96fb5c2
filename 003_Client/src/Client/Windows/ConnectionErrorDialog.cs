/*
 * Error dialog for a failed connection: it shows the message, offers a go-offline or stay-offline
 * button when offline mode is allowed, and, when an exception is given, shows a Details button
 * that toggles a scrolled view of the exception's full text.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Client.Helpers;
using Client.Interfaces;
using Gtk;

namespace Client.Windows
{
    public class ConnectionErrorDialog : BaseModalDialog
    {
        #region Private

        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butDetails;
        [Builder.Object] private readonly Button butGoOffline;
        [Builder.Object] private readonly Label lblMessage;
        [Builder.Object] private readonly TextView txtDetails;
        [Builder.Object] private readonly ScrolledWindow scrollDetails;

        #endregion

        #region Constructor

        /// <summary>
        /// ex comes last because it is optional; the private constructor takes it before
        /// offlineModeAvailable.
        /// </summary>
        public ConnectionErrorDialog(BaseConnectionDataSource connectionDataSource, string message, bool offlineModeAvailable, Exception ex = null)
            : this( connectionDataSource, message, ex, offlineModeAvailable, BuilderHelper.CreateBuilder("Windows." + nameof(ConnectionErrorDialog)))
        {
        }

        private ConnectionErrorDialog(BaseConnectionDataSource connectionDataSource, string message, Exception ex, bool offlineModeAvailable, Builder builder)
            : base(builder.GetObject(nameof(ConnectionErrorDialog)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            lblMessage.Text = message;
            // connectionDataSource is dereferenced here and must not be null; while the source is
            // going online, the button offers to stay offline instead.
            butGoOffline.Label = connectionDataSource.IsGoingOnline ? UIResources.butStayOffline : UIResources.butGoOffline;
            // All three must hold: the offline manager allows it for this data source, the caller
            // allows it, and the error is not a UserSecurityConnectionException.
            butGoOffline.Visible = OfflineManager.OfflineModeAvailable(connectionDataSource, true, null) && offlineModeAvailable && !(ex is UserSecurityConnectionException);

            // With no exception, ex?.ToString() is null, so the Details button keeps the
            // visibility set in the builder definition.
            if (!string.IsNullOrEmpty(ex?.ToString()))
            {
                butDetails.Visible = true;
                txtDetails.Buffer.Text = ex.ToString();
            }
        }

        #endregion

        #region Events

        private void OnShowDetails(object sender, EventArgs args)
        {
            scrollDetails.Visible = !scrollDetails.Visible;
        }

        #endregion
    }
}
