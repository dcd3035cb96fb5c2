// Thin C# class for GTK 3's native GtkSearchEntry, which Debian's GTK# 3 (bound to GTK 3.0) has no class for.
// Only the members the program calls; each goes to libgtk-3 through P/Invoke.
using System;
using System.Runtime.InteropServices;

namespace Gtk
{
    public class SearchEntry : Entry
    {
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_search_entry_get_type();
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_entry_get_placeholder_text(IntPtr entry);
        [DllImport(Native.Gtk)] private static extern void gtk_entry_set_placeholder_text(IntPtr entry, IntPtr text);

        public SearchEntry(IntPtr raw) : base(raw)
        {
        }

        public static new GLib.GType GType => new GLib.GType(gtk_search_entry_get_type());

        public string PlaceholderText
        {
            get => GLib.Marshaller.Utf8PtrToString(gtk_entry_get_placeholder_text(Handle));
            set => Native.WithString(value, t => gtk_entry_set_placeholder_text(Handle, t));
        }

        [GLib.Signal("search-changed")]
        public event EventHandler SearchChanged
        {
            add => AddSignalHandler("search-changed", value);
            remove => RemoveSignalHandler("search-changed", value);
        }
    }
}
