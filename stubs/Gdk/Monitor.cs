// Thin C# class for GDK 3.22's monitors (GdkMonitor and the GdkDisplay calls that list them), which Debian's GTK# 3
// (bound to GTK 3.0) has no class for. Only the members the program calls; each goes to libgdk-3 through P/Invoke.
using System;
using System.Runtime.InteropServices;

namespace Gdk
{
    public class Monitor : GLib.Object
    {
        private const string Lib = "libgdk-3.so.0";

        [DllImport(Lib)] private static extern void gdk_monitor_get_geometry(IntPtr monitor, out Rectangle geometry);
        [DllImport(Lib)] private static extern void gdk_monitor_get_workarea(IntPtr monitor, out Rectangle workarea);
        [DllImport(Lib)] private static extern bool gdk_monitor_is_primary(IntPtr monitor);

        public Monitor(IntPtr raw) : base(raw)
        {
        }

        public Rectangle Geometry
        {
            get
            {
                gdk_monitor_get_geometry(this.Handle, out Rectangle geometry);
                return geometry;
            }
        }

        public bool IsPrimary => gdk_monitor_is_primary(this.Handle);

        public Rectangle Workarea
        {
            get
            {
                gdk_monitor_get_workarea(this.Handle, out Rectangle workarea);
                return workarea;
            }
        }
    }

    public static class DisplayMonitorExtensions
    {
        private const string Lib = "libgdk-3.so.0";

        [DllImport(Lib)] private static extern int gdk_display_get_n_monitors(IntPtr display);
        [DllImport(Lib)] private static extern IntPtr gdk_display_get_monitor(IntPtr display, int index);
        [DllImport(Lib)] private static extern IntPtr gdk_display_get_primary_monitor(IntPtr display);
        [DllImport(Lib)] private static extern IntPtr gdk_display_get_monitor_at_window(IntPtr display, IntPtr window);

        public static int GetNMonitors(this Display display) => gdk_display_get_n_monitors(display.Handle);

        public static Monitor GetMonitor(this Display display, int index) => Wrap(gdk_display_get_monitor(display.Handle, index));

        public static Monitor GetMonitorAtWindow(this Display display, Window window) => Wrap(gdk_display_get_monitor_at_window(display.Handle, window.Handle));

        // The primary monitor, or the first one when the display names none.
        public static Monitor GetPrimaryMonitor(this Display display) => Wrap(gdk_display_get_primary_monitor(display.Handle)) ?? display.GetMonitor(0);

        private static Monitor Wrap(IntPtr monitor) => monitor == IntPtr.Zero ? null : new Monitor(monitor);
    }
}
