using System;
using System.IO;
using System.Reflection;
using Client.Translations;
using Gtk;

namespace Client.Helpers
{
    // Loads the program's Glade layouts (embedded resources named after the layout, e.g. "Windows.MainWindow")
    // and gives their widgets their texts.
    public static class BuilderHelper
    {
        private static readonly Assembly assembly = typeof(BuilderHelper).Assembly;

        public static Builder CreateBuilder(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            EnsureManagedValueType();

            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                    throw new ArgumentException($"The layout \"{name}\" is not embedded in {assembly.GetName().Name}.", nameof(name));

                using (var reader = new StreamReader(stream))
                {
                    var builder = new Builder();
                    builder.AddFromString(reader.ReadToEnd());
                    return builder;
                }
            }
        }

        public static void Translate(Widget widget)
        {
            WidgetTranslator.Translate(widget);
        }

        // Makes every input of a view read-only: entries and text views stop being editable (their text can still be
        // selected and copied), other inputs (buttons, check boxes, combos, spins) become insensitive.
        public static void SetReadOnly(Widget widget)
        {
            switch (widget)
            {
                case null:
                case Label _:
                    return;

                case SpinButton spinButton:
                    spinButton.Sensitive = false;
                    return;

                case Entry entry:
                    entry.IsEditable = false;
                    return;

                case TextView textView:
                    textView.Editable = false;
                    return;

                case Button _:
                case ComboBox _:
                case Scale _:
                case Switch _:
                    widget.Sensitive = false;
                    return;

                case Container container:
                    foreach (Widget child in container.Children)
                        SetReadOnly(child);
                    return;
            }
        }

        // Layouts name the type of columns that hold C# objects "GtkSharpValue": GTK# registers that boxed type the
        // first time it maps a managed type to a GType, which must happen before GtkBuilder parses such a column.
        private static void EnsureManagedValueType()
        {
            GLib.GType unused = (GLib.GType)typeof(BuilderHelper);
        }
    }
}
