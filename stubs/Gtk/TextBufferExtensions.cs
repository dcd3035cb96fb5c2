// gtk_text_buffer_insert_markup (GTK 3.16), which Debian's GTK# 3 (bound to GTK 3.0) has no method for: inserts
// Pango markup at an iterator, through P/Invoke into libgtk-3.
using System;
using System.Runtime.InteropServices;

namespace Gtk
{
    public static class TextBufferExtensions
    {
        [DllImport(Native.Gtk)]
        private static extern void gtk_text_buffer_insert_markup(IntPtr buffer, ref TextIter iter, IntPtr markup, int length);

        /// <summary>Inserts the markup at the iterator, which is moved to the end of the inserted text.</summary>
        public static void InsertMarkup(this TextBuffer buffer, ref TextIter iter, string markup)
        {
            TextIter position = iter;
            Native.WithString(markup ?? string.Empty, text => gtk_text_buffer_insert_markup(buffer.Handle, ref position, text, -1));
            iter = position;
        }
    }
}
