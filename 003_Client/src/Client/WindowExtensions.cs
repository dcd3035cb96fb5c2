using Core;

namespace Client
{
    public static class WindowExtensions
    {
        /// <summary>Wraps a GDK window so the core can be handed it as its owner window.</summary>
        public static IWindow ToIWindow(this Gdk.Window window)
        {
            return window == null ? null : new Window(window);
        }
    }
}
