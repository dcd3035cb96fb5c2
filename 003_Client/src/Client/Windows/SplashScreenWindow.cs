/*
 * Shows an undecorated, modal, centred splash window with the logo. Half a second later it runs
 * the given workload once on the GTK main loop, then destroys itself.
 */
using System;
using Gdk;
using Gtk;
using Client.Helpers;
using Action = System.Action;

namespace Client.Windows
{
    public class SplashScreenWindow : Gtk.Window
    {
        private readonly Action workload;

	    public SplashScreenWindow(Action workload) : base(Gtk.WindowType.Toplevel)
        {
            this.AppPaintable = true;
            this.Decorated = false;
            this.Modal = true;
            this.SetDefaultSize(600, 400);
            this.TypeHint = WindowTypeHint.Splashscreen;
            // Uses the screen's RGBA visual, so the painted window can have transparent areas.
            this.Visual = this.Screen.RgbaVisual;
            this.WindowPosition = WindowPosition.Center;

            this.Icon = Pixbuf.LoadFromResource(ResourceHelper.GetFullResourceName(@"Resources.Images.icon.icns"));
            this.Add(Image.LoadFromResource(ResourceHelper.GetFullResourceName(@"Resources.Images.SplashScreenLogo.png")));

            this.ShowAll();

            this.workload = workload;
            // The delay gives the window time to be drawn before the workload starts.
            GLib.Timeout.Add(500, DoWork);
        }

        private bool DoWork()
        {
            this.workload?.Invoke();
            this.Destroy();
            // Returning false removes the timeout, so the workload runs only once.
            return false;
        }
    }
}
