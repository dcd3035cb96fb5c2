using Gtk;

namespace Client.Windows.Smart
{
    /// <summary>What GTK's StyleContext lacks in the GTK# 3.0 binding and the "smart" password strength styling needs.</summary>
    public static class StyleContextExtensions
    {
        /// <summary>Removes every style class of the context (e.g. the previous strength colour of a password entry).</summary>
        public static void ClearClasses(this StyleContext context)
        {
            if (context == null)
            {
                return;
            }

            foreach (string name in context.ListClasses())
            {
                context.RemoveClass(name);
            }
        }
    }
}
