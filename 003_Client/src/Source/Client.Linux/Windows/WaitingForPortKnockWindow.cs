/*
 * Modal waiting dialog that polls PortKnockManager.SequenceCompleted once a second on a timer
 * thread. When the flag turns true, it stops the timer and answers Ok, with the response and hide
 * marshalled through ThreadManager.Invoke. Cancel stops the polling and answers Cancel.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using System;
using System.Timers;

namespace Client.Windows
{
    public class WaitingForPortKnockWindow : BaseModalDialog
    {
        private readonly Timer timer;
        public WaitingForPortKnockWindow() : this(BuilderHelper.CreateBuilder("Windows.WaitingForPortKnockWindow"))
        {
            
        }

        private WaitingForPortKnockWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            timer = new Timer
            {
                Interval = 1000
            };


            timer.Elapsed += TimerTick;
            timer.Start();
        }

        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            if (!PortKnockManager.SequenceCompleted)
            {
                return;
            }

            // Stopping first keeps a later tick from responding twice.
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
            Respond(ResponseType.Cancel);
            Hide();
        }
    }
}
