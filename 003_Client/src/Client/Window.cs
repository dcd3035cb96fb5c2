/*
 * Wraps a GDK window so it can be passed around as an IWindow.
 */
using Core;
using Gdk;

namespace Client
{
    public class Window : IWindow
    {
        public Window(Gdk.Window window)
        {
            NativeWindow = window;
        }

        public Gdk.Window NativeWindow { get; }
    }
}
