/*
 * Modal window that shows a connection's current one-time code and refreshes it every second.
 * RefreshUI generates the code from the connection's OTP settings and updates the code and
 * remaining-seconds labels. Each time a new non-empty code appears, it records a view through
 * DataEntryConnectionTypeManager. A System.Timers.Timer ticks on a pool thread, so each tick
 * marshals RefreshUI onto the GTK thread, and the timer follows the window's Shown, Hidden and
 * Destroyed events. An optional QR image of the secret can be toggled.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;
using System;
using System.Timers;

namespace Client.Windows
{
    public class ViewOTPWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Label lblCode;
        [Builder.Object] private readonly Label lblConnection;
        [Builder.Object] private readonly Label lblFolder;
        [Builder.Object] private readonly Label lblRemainingSeconds;
        [Builder.Object] private readonly CheckButton chkShowQRCode;
        [Builder.Object] private readonly Image imgSecretCodeQR;
        private readonly Connection connection;
        private readonly OpenSessionComment prompt;
        private readonly Timer timer;
        private string code;

        public ViewOTPWindow(Connection connection, OpenSessionComment prompt) : this(connection, prompt, BuilderHelper.CreateBuilder("Windows.ViewOTPWindow"))
        {

        }

        private ViewOTPWindow(Connection connection, OpenSessionComment prompt, Builder builder) : base(builder.GetObject("ViewOTPWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            this.prompt = prompt;

            this.lblConnection.Text = connection.Name;
            this.lblFolder.Text = connection.GroupNameFormatted;

            // Runs once before the timer starts, so a code is on screen at once and lblCode is set
            // before the QR check below reads it.
            this.RefreshUI();


            // The QR toggle is offered only when an account name is configured and the code label
            // does not read "0".
            this.chkShowQRCode.Visible = !string.IsNullOrEmpty(this.connection.Credentials.OTPQRCodeAccountName) && this.lblCode.Text != "0";
            this.imgSecretCodeQR.Visible = this.chkShowQRCode.Active;


            if (!string.IsNullOrEmpty(this.connection.Credentials.OTPQRCodeAccountName))
            {
                var qrCodeBytes = OtpHelper.GetQRCodeImage(this.connection.Credentials.OTPQRCodeApplicationName, this.connection.Credentials.OTPQRCodeAccountName, this.connection.Credentials.OTPKey);
                imgSecretCodeQR.Pixbuf = new Pixbuf(qrCodeBytes);
            }

            timer = new Timer();
            timer.Interval = 1000;
            timer.Elapsed += this.TimerTick;
            this.Shown += (s, a) => this.timer.Start();
            this.Hidden += (s, a) => this.timer.Stop();
            // Destroyed both stops and disposes the timer; Shown and Hidden only start and stop
            // it, so hiding and then reshowing resumes ticking.
            this.Destroyed += (s, a) => { this.timer.Stop(); this.timer.Dispose(); };
            timer.Start();
        }

        private void RefreshUI()
        {
            var result = OtpHelper.Generate(this.connection.Credentials.OTPKey, this.connection.Credentials.OTPTimeStep, this.connection.Credentials.OTPHashAlgorithm, this.connection.Credentials.OTPCodeSize);

            // With no result the labels keep their previous values.
            if (result == null)
            {
                return;
            }

            // Comparing with the label text records the view once per new code, not once per tick.
            if (!String.IsNullOrEmpty(result.Code) && this.lblCode.Text != result.Code)
            {
                DataEntryConnectionTypeManager.TouchViewPassword(this.connection, this.prompt);
            }

            // The code field keeps the last shown code for OnCopyToClipboard.
            this.lblCode.Text = this.code = result.Code;
            this.lblRemainingSeconds.Text = result.RemainingSeconds.ToString();
        }

        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            Gtk.Application.Invoke((s, a) => this.RefreshUI());
        }

        public void OnCopyToClipboard(object sender, EventArgs args)
        {
            ClipboardManager.Copy(code);
        }

        public void OnShowQRCode(object sender, EventArgs args)
        {
            this.imgSecretCodeQR.Visible = this.chkShowQRCode.Active;
        }

        public void OnOk(object sender, EventArgs args)
        {
            this.timer.Stop();
            this.Hide();
        }
    }
}
