// gdk_keymap_get_modifier_state (GDK 3.4), which Debian's GTK# 3 (bound to GTK 3.0) has no property for: the state of
// the keyboard's modifier keys (Shift, Control, ...) right now, through P/Invoke into libgdk-3.
using System;
using System.Runtime.InteropServices;

namespace Gdk
{
    public static class KeymapExtensions
    {
        private const string Lib = "libgdk-3.so.0";

        [DllImport(Lib)] private static extern uint gdk_keymap_get_modifier_state(IntPtr keymap);

        extension(Keymap keymap)
        {
            /// <summary>The modifier keys held down now, as a <see cref="ModifierType"/> mask.</summary>
            public uint ModifierState => keymap == null ? 0 : gdk_keymap_get_modifier_state(keymap.Handle);
        }
    }
}
