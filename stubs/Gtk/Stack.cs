// Thin C# class for GTK 3's native GtkStack, which Debian's GTK# 3 (bound to GTK 3.0) has no class for.
// Only the members the program calls; each goes to libgtk-3 through P/Invoke.
using System;
using System.Runtime.InteropServices;

namespace Gtk
{
    /// <summary>
    /// Holds only the first eight transitions, with GTK's numbers. GTK's GtkStackTransitionType
    /// goes on with the over, under and rotate kinds, which this enum cannot name.
    /// </summary>
    public enum StackTransitionType
    {
        None = 0,
        Crossfade = 1,
        SlideRight = 2,
        SlideLeft = 3,
        SlideUp = 4,
        SlideDown = 5,
        SlideLeftRight = 6,
        SlideUpDown = 7
    }

    public class Stack : Container
    {
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_stack_new();
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_stack_get_type();
        [DllImport(Native.Gtk)] private static extern void gtk_stack_add_named(IntPtr stack, IntPtr child, IntPtr name);
        [DllImport(Native.Gtk)] private static extern void gtk_stack_add_titled(IntPtr stack, IntPtr child, IntPtr name, IntPtr title);
        [DllImport(Native.Gtk)] private static extern void gtk_stack_set_visible_child_full(IntPtr stack, IntPtr name, int transition);
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_stack_get_visible_child(IntPtr stack);
        [DllImport(Native.Gtk)] private static extern void gtk_stack_set_visible_child(IntPtr stack, IntPtr child);
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_stack_get_visible_child_name(IntPtr stack);
        [DllImport(Native.Gtk)] private static extern void gtk_stack_set_visible_child_name(IntPtr stack, IntPtr name);
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_stack_get_child_by_name(IntPtr stack, IntPtr name);

        public Stack(IntPtr raw) : base(raw)
        {
        }

        public Stack() : base(IntPtr.Zero)
        {
            if (GetType() == typeof(Stack))
            {
                Raw = gtk_stack_new();
            }
            else
            {
                CreateNativeObject(new string[0], new GLib.Value[0]);
            }
        }

        public static new GLib.GType GType => new GLib.GType(gtk_stack_get_type());

        public void AddNamed(Widget child, string name)
        {
            Native.WithString(name, n => gtk_stack_add_named(Handle, child.Handle, n));
        }

        public void AddTitled(Widget child, string name, string title)
        {
            Native.WithString(name, n => Native.WithString(title, t => gtk_stack_add_titled(Handle, child.Handle, n, t)));
        }

        public void SetVisibleChildFull(string name, StackTransitionType transition)
        {
            Native.WithString(name, n => gtk_stack_set_visible_child_full(Handle, n, (int)transition));
        }

        public Widget GetChildByName(string name)
        {
            IntPtr child = IntPtr.Zero;
            Native.WithString(name, n => child = gtk_stack_get_child_by_name(Handle, n));
            return GLib.Object.GetObject(child) as Widget;
        }

        public Widget VisibleChild
        {
            get => GLib.Object.GetObject(gtk_stack_get_visible_child(Handle)) as Widget;
            set => gtk_stack_set_visible_child(Handle, value.Handle);
        }

        public string VisibleChildName
        {
            get => GLib.Marshaller.Utf8PtrToString(gtk_stack_get_visible_child_name(Handle));
            set => Native.WithString(value, n => gtk_stack_set_visible_child_name(Handle, n));
        }
    }

    /// <summary>
    /// Can only wrap an existing native pointer. Unlike GtkSharp's StackSwitcher, it has no
    /// constructor that makes a new switcher and no way to set the stack it switches.
    /// </summary>
    public class StackSwitcher : Box
    {
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_stack_switcher_get_type();

        public StackSwitcher(IntPtr raw) : base(raw)
        {
        }

        public static new GLib.GType GType => new GLib.GType(gtk_stack_switcher_get_type());
    }

    internal static class Native
    {
        public const string Gtk = "libgtk-3.so.0";

        public static void WithString(string value, Action<IntPtr> call)
        {
            IntPtr native = GLib.Marshaller.StringToPtrGStrdup(value);
            try
            {
                call(native);
            }
            finally
            {
                GLib.Marshaller.Free(native);
            }
        }
    }
}
