// Thin C# class for GTK 3's native GtkPopover, which Debian's GTK# 3 (bound to GTK 3.0) has no class for.
// Only the members the program calls; each goes to libgtk-3 through P/Invoke.
using System;
using System.Runtime.InteropServices;

namespace Gtk
{
    public class Popover : Bin
    {
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_popover_get_type();
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_popover_get_relative_to(IntPtr popover);
        [DllImport(Native.Gtk)] private static extern void gtk_popover_set_relative_to(IntPtr popover, IntPtr widget);
        [DllImport(Native.Gtk)] private static extern void gtk_popover_popup(IntPtr popover);

        public Popover(IntPtr raw) : base(raw)
        {
        }

        public static new GLib.GType GType => new GLib.GType(gtk_popover_get_type());

        public Widget RelativeTo
        {
            get => GLib.Object.GetObject(gtk_popover_get_relative_to(Handle)) as Widget;
            set => gtk_popover_set_relative_to(Handle, value?.Handle ?? IntPtr.Zero);
        }

        public void Popup()
        {
            gtk_popover_popup(Handle);
        }
    }
}
