// Thin C# classes for GTK 3's native GtkFlowBox and GtkFlowBoxChild, which Debian's GTK# 3 (bound to GTK 3.0)
// has no class for. Only the members the program calls; each goes to libgtk-3 through P/Invoke.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Gtk
{
    public class FlowBoxChild : Bin
    {
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_flow_box_child_new();
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_flow_box_child_get_type();

        public FlowBoxChild(IntPtr raw) : base(raw)
        {
        }

        public FlowBoxChild() : base(IntPtr.Zero)
        {
            if (GetType() == typeof(FlowBoxChild))
            {
                Raw = gtk_flow_box_child_new();
            }
            else
            {
                CreateNativeObject(new string[0], new GLib.Value[0]);
            }
        }

        public static new GLib.GType GType => new GLib.GType(gtk_flow_box_child_get_type());
    }

    public class ChildActivatedArgs : GLib.SignalArgs
    {
        public FlowBoxChild Child => (FlowBoxChild)Args[0];
    }

    public delegate void ChildActivatedHandler(object o, ChildActivatedArgs args);

    public class FlowBox : Container, IOrientable
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate bool NativeFilter(IntPtr child, IntPtr data);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int NativeSort(IntPtr child1, IntPtr child2, IntPtr data);

        [DllImport(Native.Gtk)] private static extern IntPtr gtk_flow_box_new();
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_flow_box_get_type();
        [DllImport(Native.Gtk)] private static extern void gtk_flow_box_set_filter_func(IntPtr box, NativeFilter filter, IntPtr data, IntPtr destroy);
        [DllImport(Native.Gtk)] private static extern void gtk_flow_box_set_sort_func(IntPtr box, NativeSort sort, IntPtr data, IntPtr destroy);
        [DllImport(Native.Gtk)] private static extern void gtk_flow_box_invalidate_filter(IntPtr box);
        [DllImport(Native.Gtk)] private static extern void gtk_flow_box_invalidate_sort(IntPtr box);
        [DllImport(Native.Gtk)] private static extern IntPtr gtk_flow_box_get_selected_children(IntPtr box);
        [DllImport(Native.Gtk)] private static extern void gtk_flow_box_select_child(IntPtr box, IntPtr child);
        [DllImport(Native.Gtk)] private static extern uint gtk_flow_box_get_max_children_per_line(IntPtr box);
        [DllImport(Native.Gtk)] private static extern void gtk_flow_box_set_max_children_per_line(IntPtr box, uint count);
        [DllImport("libglib-2.0.so.0")] private static extern void g_list_free(IntPtr list);

        private NativeFilter nativeFilter;
        private NativeSort nativeSort;
        private Func<FlowBoxChild, bool> filterFunc;
        private Func<FlowBoxChild, FlowBoxChild, int> sortFunc;

        public FlowBox(IntPtr raw) : base(raw)
        {
        }

        public FlowBox() : base(IntPtr.Zero)
        {
            if (GetType() == typeof(FlowBox))
            {
                Raw = gtk_flow_box_new();
            }
            else
            {
                CreateNativeObject(new string[0], new GLib.Value[0]);
            }
        }

        public static new GLib.GType GType => new GLib.GType(gtk_flow_box_get_type());

        public Orientation Orientation
        {
            get => (Orientation)(int)GetProperty("orientation").Val;
            set => SetProperty("orientation", new GLib.Value(value));
        }

        public uint MaxChildrenPerLine
        {
            get => gtk_flow_box_get_max_children_per_line(Handle);
            set => gtk_flow_box_set_max_children_per_line(Handle, value);
        }

        public Func<FlowBoxChild, bool> FilterFunc
        {
            get => filterFunc;
            set
            {
                filterFunc = value;
                nativeFilter = value == null ? null : new NativeFilter((child, data) => value(GLib.Object.GetObject(child) as FlowBoxChild));
                gtk_flow_box_set_filter_func(Handle, nativeFilter, IntPtr.Zero, IntPtr.Zero);
            }
        }

        public Func<FlowBoxChild, FlowBoxChild, int> SortFunc
        {
            get => sortFunc;
            set
            {
                sortFunc = value;
                nativeSort = value == null ? null : new NativeSort((a, b, data) => value(GLib.Object.GetObject(a) as FlowBoxChild, GLib.Object.GetObject(b) as FlowBoxChild));
                gtk_flow_box_set_sort_func(Handle, nativeSort, IntPtr.Zero, IntPtr.Zero);
            }
        }

        public List<FlowBoxChild> SelectedChildren
        {
            get
            {
                var children = new List<FlowBoxChild>();
                IntPtr list = gtk_flow_box_get_selected_children(Handle);
                for (IntPtr node = list; node != IntPtr.Zero; node = Marshal.ReadIntPtr(node, IntPtr.Size))
                {
                    children.Add(GLib.Object.GetObject(Marshal.ReadIntPtr(node)) as FlowBoxChild);
                }

                g_list_free(list);
                return children;
            }
        }

        public void InvalidateFilter()
        {
            gtk_flow_box_invalidate_filter(Handle);
        }

        public void InvalidateSort()
        {
            gtk_flow_box_invalidate_sort(Handle);
        }

        /// <summary>
        /// A null child throws NullReferenceException here, where GtkSharp's generated binding
        /// passes a null pointer on to GTK, which only logs a critical warning.
        /// </summary>
        public void SelectChild(FlowBoxChild child)
        {
            gtk_flow_box_select_child(Handle, child.Handle);
        }

        [GLib.Signal("child-activated")]
        public event ChildActivatedHandler ChildActivated
        {
            add => AddSignalHandler("child-activated", value, typeof(ChildActivatedArgs));
            remove => RemoveSignalHandler("child-activated", value);
        }

        [GLib.Signal("selected-children-changed")]
        public event EventHandler SelectedChildrenChanged
        {
            add => AddSignalHandler("selected-children-changed", value);
            remove => RemoveSignalHandler("selected-children-changed", value);
        }
    }
}
