// gtk_scrolled_window_get/set_overlay_scrolling (GTK 3.16), which Debian's GTK# 3 (bound to GTK 3.0) has no property
// for: whether the scroll bars float over the content, through P/Invoke into libgtk-3.
using System;
using System.Runtime.InteropServices;

namespace Gtk
{
    public static class ScrolledWindowExtensions
    {
        [DllImport(Native.Gtk)] private static extern bool gtk_scrolled_window_get_overlay_scrolling(IntPtr window);
        [DllImport(Native.Gtk)] private static extern void gtk_scrolled_window_set_overlay_scrolling(IntPtr window, bool overlay);

        extension(ScrolledWindow window)
        {
            /// <summary>Whether the scroll bars are drawn over the content (shown while scrolling) rather than beside it.</summary>
            public bool OverlayScrolling
            {
                get => gtk_scrolled_window_get_overlay_scrolling(window.Handle);
                set => gtk_scrolled_window_set_overlay_scrolling(window.Handle, value);
            }
        }
    }
}
