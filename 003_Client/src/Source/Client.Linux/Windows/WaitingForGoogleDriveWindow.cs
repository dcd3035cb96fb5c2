/*
 * Modal waiting dialog for Google Drive sign-in. The constructor starts
 * GoogleDriveManager.DoGoogleDriveAuthentication on a background thread, which stores its tuple in
 * GoogleDriveAuthenticationResult. It also starts a one-second timer that answers Ok once
 * GoogleDriveManager.GoogleDriveLoginCode is non-empty. Cancel stops the timer, cancels the
 * authentication and answers Cancel.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;
using System.Timers;

namespace Client.Windows
{
    public class WaitingForGoogleDriveWindow : BaseModalDialog
    {
        private readonly Timer timer;

        public WaitingForGoogleDriveWindow() : this(BuilderHelper.CreateBuilder("Windows.WaitingForGoogleDriveWindow"))
        {
            
        }

        /// <summary>
        /// Stays (empty, false) until the background call returns, and it is written from that
        /// background thread.
        /// </summary>
        public (string Result, bool Status) GoogleDriveAuthenticationResult = (String.Empty, false);

        private WaitingForGoogleDriveWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            timer = new Timer
            {
                Interval = 1000
            };


            timer.Elapsed += TimerTick;
            timer.Start();
            ThreadManager.ExecuteInBackground(o =>
            {
                GoogleDriveAuthenticationResult = GoogleDriveManager.DoGoogleDriveAuthentication();
            });

        }

        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            if (String.IsNullOrEmpty(GoogleDriveManager.GoogleDriveLoginCode))
            {
                return;
            }

            // Stopped before marshalling so later ticks do not respond a second time.
            timer.Stop();
            ThreadManager.Invoke(() =>
            {
                Respond(ResponseType.Ok);
                Hide();
            }, false);
            
        }

        private void OnCancel(object sender, EventArgs args)
        {
            timer.Stop();
            GoogleDriveManager.CancelGoogleDriveAuthentication();
            Respond(ResponseType.Cancel);
            Hide();
        }
    }
}
