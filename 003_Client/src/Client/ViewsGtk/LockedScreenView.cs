/*
 * Shows the lock screen, loaded from a Builder layout, with the application icon scaled to 128 by
 * 128 pixels. When the user submits a password, it is checked through LockService, and the UI is
 * unlocked only when that check returns true. Any exception from the check goes to
 * LogManager.HandleException.
 */
namespace Client.Views
{
    using Client.Helpers;
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Managers;
    using Gdk;
    using Gtk;
    using System;

    public class LockedScreenView : Gtk.Box
    {
        [Builder.Object] private readonly Gtk.Image imgApplication;
        [Builder.Object] private readonly Gtk.Entry txtPassword;

        public LockedScreenView() : this(BuilderHelper.CreateBuilder("Views.LockedScreenView"))
        { }
        
        private LockedScreenView(Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            var pixbuf = Pixbuf.LoadFromResource(ResourceHelper.GetFullResourceName("Resources.Images.icon.icns"));

            this.imgApplication.Pixbuf = pixbuf.ScaleSimple(128, 128, InterpType.Bilinear);
        }

        private void OnVerifyPassword(object sender, EventArgs args)
        {
            string password = this.txtPassword.Text;
            // The entry is cleared before the check, so the typed password is gone whether the
            // check passes, fails or throws.
            this.txtPassword.Text = string.Empty;

            try
            {
                if (LockService.EnsureApplicationUnlocked(password))
                {
                    UIService.UnlockUI();
                }
            }
            catch (Exception ex)
            {
                LogManager.HandleException(ex);
            }
        }
    }
}
