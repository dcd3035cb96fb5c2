// gtk_text_view_get/set_monospace (GTK 3.16), which Debian's GTK# 3 (bound to GTK 3.0) has no property for: whether
// the text view uses a fixed-width font, through P/Invoke into libgtk-3.
using System;
using System.Runtime.InteropServices;

namespace Gtk
{
    public static class TextViewExtensions
    {
        [DllImport(Native.Gtk)] private static extern bool gtk_text_view_get_monospace(IntPtr view);
        [DllImport(Native.Gtk)] private static extern void gtk_text_view_set_monospace(IntPtr view, bool monospace);

        extension(TextView view)
        {
            /// <summary>Whether the text is shown in a fixed-width (monospace) font.</summary>
            public bool Monospace
            {
                get => gtk_text_view_get_monospace(view.Handle);
                set => gtk_text_view_set_monospace(view.Handle, value);
            }
        }
    }
}
