// Thin C# class for VTE's terminal widget (VteTerminal, Debian package libvte-2.91-0), which has no C# binding in
// Debian. Only the members the program calls; each goes to libvte-2.91 through P/Invoke, so the real terminal runs.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Vte
{
    public class Terminal : Gtk.Widget
    {
        private const string Lib = "libvte-2.91.so.0";

        [DllImport(Lib)] private static extern IntPtr vte_terminal_new();
        [DllImport(Lib)] private static extern IntPtr vte_terminal_get_type();
        [DllImport(Lib)] private static extern void vte_terminal_spawn_async(IntPtr terminal, int ptyFlags, IntPtr workingDirectory, IntPtr[] argv, IntPtr[] envv, int spawnFlags, IntPtr childSetup, IntPtr childSetupData, IntPtr childSetupDataDestroy, int timeout, IntPtr cancellable, SpawnCallback callback, IntPtr userData);
        [DllImport(Lib)] private static extern void vte_terminal_feed(IntPtr terminal, byte[] data, IntPtr length);
        [DllImport(Lib)] private static extern void vte_terminal_feed_child(IntPtr terminal, byte[] text, IntPtr length);
        [DllImport(Lib)] private static extern IntPtr vte_terminal_get_text(IntPtr terminal, IntPtr isSelected, IntPtr userData, IntPtr attributes);
        [DllImport(Lib)] private static extern void vte_terminal_copy_clipboard_format(IntPtr terminal, int format);
        [DllImport(Lib)] private static extern void vte_terminal_paste_clipboard(IntPtr terminal);
        [DllImport(Lib)] private static extern void vte_terminal_reset(IntPtr terminal, bool clearTabstops, bool clearHistory);
        [DllImport(Lib)] private static extern void vte_terminal_set_scrollback_lines(IntPtr terminal, IntPtr lines);
        [DllImport(Lib)] private static extern IntPtr vte_terminal_get_column_count(IntPtr terminal);
        [DllImport(Lib)] private static extern IntPtr vte_terminal_get_row_count(IntPtr terminal);
        [DllImport("libglib-2.0.so.0")] private static extern void g_free(IntPtr mem);
        [DllImport("libgtk-3.so.0")] private static extern IntPtr gtk_scrollable_get_vadjustment(IntPtr scrollable);

        // VteTerminalSpawnAsyncCallback: the process id of the child started (-1 when it could not start).
        private delegate void SpawnCallback(IntPtr terminal, int pid, IntPtr error, IntPtr userData);

        // Kept while the terminal lives: VTE calls it once the child has started.
        private SpawnCallback spawned;

        public Terminal() : base(vte_terminal_new())
        {
        }

        public Terminal(IntPtr raw) : base(raw)
        {
        }

        public static new GLib.GType GType => new GLib.GType(vte_terminal_get_type());

        // The process id of the last child started by Spawn; 0 until it has started.
        public int ChildPid { get; private set; }

        public long ColumnCount => vte_terminal_get_column_count(this.Handle).ToInt64();

        public long RowCount => vte_terminal_get_row_count(this.Handle).ToInt64();

        // The vertical adjustment of the terminal (VteTerminal is a GtkScrollable), for a scroll bar.
        public Gtk.Adjustment Vadjustment => GLib.Object.GetObject(gtk_scrollable_get_vadjustment(this.Handle)) as Gtk.Adjustment;

        public long ScrollbackLines
        {
            set => vte_terminal_set_scrollback_lines(this.Handle, new IntPtr(value));
        }

        // The text the terminal shows (its screen).
        public string Text
        {
            get
            {
                IntPtr text = vte_terminal_get_text(this.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                if (text == IntPtr.Zero)
                    return string.Empty;

                try
                {
                    return GLib.Marshaller.Utf8PtrToString(text);
                }
                finally
                {
                    g_free(text);
                }
            }
        }

        // The child process exited (its exit status in Args[0]).
        public event EventHandler ChildExited
        {
            add => this.AddSignalHandler("child-exited", value, typeof(GLib.SignalArgs));
            remove => this.RemoveSignalHandler("child-exited", value);
        }

        public event EventHandler ContentsChanged
        {
            add => this.AddSignalHandler("contents-changed", value, typeof(GLib.SignalArgs));
            remove => this.RemoveSignalHandler("contents-changed", value);
        }

        public void CopyClipboard() => vte_terminal_copy_clipboard_format(this.Handle, 0);

        // Shows text in the terminal as if the child had written it.
        public void Feed(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
            vte_terminal_feed(this.Handle, data, new IntPtr(data.Length));
        }

        // Sends text to the child as if the user had typed it.
        public void FeedChild(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
            vte_terminal_feed_child(this.Handle, data, new IntPtr(data.Length));
        }

        public void PasteClipboard() => vte_terminal_paste_clipboard(this.Handle);

        public void Reset(bool clearTabstops, bool clearHistory) => vte_terminal_reset(this.Handle, clearTabstops, clearHistory);

        // Starts a program in the terminal (argv[0] looked up in PATH), with the given extra environment.
        public void Spawn(string workingDirectory, string[] argv, string[] environment)
        {
            IntPtr directory = workingDirectory == null ? IntPtr.Zero : GLib.Marshaller.StringToPtrGStrdup(workingDirectory);
            IntPtr[] nativeArgv = ToNative(argv);
            IntPtr[] nativeEnv = environment == null ? null : ToNative(environment);
            this.ChildPid = 0;
            this.spawned = (terminal, pid, error, userData) => this.ChildPid = pid;
            try
            {
                // VTE_PTY_DEFAULT, G_SPAWN_SEARCH_PATH (1 << 2), no timeout (-1).
                vte_terminal_spawn_async(this.Handle, 0, directory, nativeArgv, nativeEnv, 1 << 2, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, -1, IntPtr.Zero, this.spawned, IntPtr.Zero);
            }
            finally
            {
                GLib.Marshaller.Free(directory);
                Free(nativeArgv);
                Free(nativeEnv);
            }
        }

        private static IntPtr[] ToNative(string[] values)
        {
            var result = new IntPtr[values.Length + 1];
            for (int i = 0; i < values.Length; i++)
                result[i] = GLib.Marshaller.StringToPtrGStrdup(values[i]);
            return result;
        }

        private static void Free(IntPtr[] values)
        {
            if (values == null)
                return;

            foreach (IntPtr value in values)
                GLib.Marshaller.Free(value);
        }
    }
}
