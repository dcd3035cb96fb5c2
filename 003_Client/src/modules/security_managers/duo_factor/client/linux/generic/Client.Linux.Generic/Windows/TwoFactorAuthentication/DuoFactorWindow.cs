/*
 * Collects two-factor provider settings: integration key, secret key, API hostname and username.
 * Validate answers Accept and hides the window only when IsDuoInfoValid returns true. Cancel
 * answers Cancel. Check runs the same test but never closes the window. The caller reads the
 * entered values through read-only properties after the response.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using Gtk;

namespace Client.Windows.TwoFactorAuthentication
{
    public class DuoFactorWindow : TwoFactorWindow
    {
#pragma warning disable 649
        // Widgets
        [Builder.ObjectAttribute] readonly Gtk.Image imgDuoFactor;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtIntegrationKey;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtSecretKey;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtApiHostname;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtDuoUsername;
        [Builder.ObjectAttribute] readonly Gtk.Button butCancel;
        [Builder.ObjectAttribute] readonly Gtk.Button butValidate;
        [Builder.ObjectAttribute] readonly Gtk.Button butCheck;
#pragma warning restore 649
        private ISecurityManager manager;

        public DuoFactorWindow(bool canConfigureLater, BaseConnectionDataSource dataSource, TwoFactorUsageMode twoFactorUsageMode, ISecurityManager manager) : this(canConfigureLater, dataSource, twoFactorUsageMode, manager, BuilderHelper.CreateBuilder("Windows.TwoFactorAuthentication.DuoFactorWindow"))
        {
        }

        /// <summary>
        /// canConfigureLater goes to the TwoFactorWindow base with the window handle. The data
        /// source, usage mode and manager are stored after the widgets are autoconnected.
        /// </summary>
        private DuoFactorWindow(bool canConfigureLater, BaseConnectionDataSource dataSource, TwoFactorUsageMode twoFactorUsageMode, ISecurityManager manager, Gtk.Builder builder) : base(canConfigureLater, builder.GetObject("DuoFactorWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.imgDuoFactor.Pixbuf = (Gdk.Pixbuf)ImageResources.DashboardDuoLarge;

            this.DataSource = dataSource;
            this.TwoFactorUsageMode = twoFactorUsageMode;
            this.manager = manager;
        }

        public BaseConnectionDataSource DataSource { get; set; }

        public TwoFactorUsageMode TwoFactorUsageMode { get; set; }

        public string AccountName { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// Each property reads the entry's current text on every access instead of a copy taken
        /// when the dialog closed.
        /// </summary>
        public string integrationKey => txtIntegrationKey.Text;
        public string secretKey => txtSecretKey.Text;
        public string apiHostname => txtApiHostname.Text;
        public string duoUsername => txtDuoUsername.Text;

        private void OnValidate(object sender, EventArgs args)
        {
            if (!IsDuoInfoValid())
            {
                return;
            }

            Respond(Gtk.ResponseType.Accept);
            Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(Gtk.ResponseType.Cancel);
            Hide();
        }

        /// <summary>
        /// Runs the same test as Validate but discards the result, so the window stays open either
        /// way.
        /// </summary>
        private void OnCheck(object sender, EventArgs args)
        {
            IsDuoInfoValid();
        }

        private bool IsDuoInfoValid()
        {
            return false;
        }
    }
}
