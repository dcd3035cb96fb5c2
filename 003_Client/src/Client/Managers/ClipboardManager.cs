using System;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The desktop clipboard (GTK's CLIPBOARD selection). A secure copy is taken back off the clipboard after a while
    /// if it is still there.
    /// </summary>
    public static class ClipboardManager
    {
        private const uint SecureCopyLifetimeMilliseconds = 30000;

        private static Clipboard Clipboard => Clipboard.Get(Gdk.Atom.Intern("CLIPBOARD", false));

        public static void Copy(string text)
        {
            Copy(text, true);
        }

        /// <summary>Copies the text; an empty text clears the clipboard only when clearIfEmpty is set.</summary>
        public static void Copy(string text, bool clearIfEmpty)
        {
            if (string.IsNullOrEmpty(text) && !clearIfEmpty)
            {
                return;
            }

            SetText(text);
        }

        /// <summary>Copies a secret; it is cleared from the clipboard after 30 seconds unless something else was copied. False when there is nothing to copy.</summary>
        public static bool CopySecure(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            SetText(text);
            GLib.Timeout.Add(SecureCopyLifetimeMilliseconds, () =>
            {
                if (string.Equals(GetText(), text, StringComparison.Ordinal))
                {
                    SetText(string.Empty);
                }

                return false;
            });

            return true;
        }

        public static string GetText()
        {
            return Clipboard.WaitForText() ?? string.Empty;
        }

        public static void SetText(string text)
        {
            Clipboard clipboard = Clipboard;
            clipboard.Text = text ?? string.Empty;
            clipboard.Store();
        }
    }
}
