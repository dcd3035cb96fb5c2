/*
 * Walks a widget tree and sets each widget's shown text from the resource entry keyed by its name.
 * Translate recurses through containers, menu submenus and notebook tab labels, while GetKey
 * chooses the key and Apply writes the text to the one property each widget kind displays.
 */
using System;
using System.Runtime.InteropServices;
using Daldevel.Resources;
using Gtk;

namespace Client.Translations
{
    // Gives the widgets of a loaded layout their texts: a widget whose name (or Glade id) is a resource key
    // (lblName, butCancel, gbGeneral, mnuCopy, tpSettings...) gets the text of that key. Widgets without a key keep theirs.
    public static class WidgetTranslator
    {
        /// <summary>
        /// Reads the id that a GTK builder layout gave the widget; the returned string belongs to
        /// GTK and is only copied here.
        /// </summary>
        [DllImport("libgtk-3.so.0")]
        private static extern IntPtr gtk_buildable_get_name(IntPtr buildable);

        public static void Translate(Widget widget)
        {
            if (widget == null)
                return;

            string text = ResourceLookup.GetString(GetKey(widget));
            if (text != null)
                Apply(widget, text);

            if (widget is MenuItem menuItem && menuItem.Submenu != null)
                Translate(menuItem.Submenu);

            if (widget is Container container)
            {
                foreach (Widget child in container.Children)
                {
                    Translate(child);
                    // Tab labels are not among the notebook's children, so each one is translated
                    // through its page.
                    if (container is Notebook notebook)
                        Translate(notebook.GetTabLabel(child));
                }
            }
        }

        public static string GetKey(Widget widget)
        {
            string name = widget.Name;
            // GTK reports an unnamed widget's type name, which starts with "Gtk", so such names
            // fall back to the builder id.
            if (!string.IsNullOrEmpty(name) && !name.StartsWith("Gtk", StringComparison.Ordinal))
                return name;

            IntPtr id = gtk_buildable_get_name(widget.Handle);
            return id == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(id);
        }

        private static void Apply(Widget widget, string text)
        {
            switch (widget)
            {
                case Label label: label.Text = text; break;
                case Gtk.Window window: window.Title = text; break;
                // Buttons without a text label, such as image-only ones, are left as they are.
                case Button button when button.Label != null: button.Label = text; break;
                case MenuItem item: item.Label = text; break;
                case ToolButton toolButton: toolButton.Label = text; break;
                case Frame frame: frame.Label = text; break;
                case Expander expander: expander.Label = text; break;
            }
        }
    }
}
