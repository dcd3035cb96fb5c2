/*
 * Reads the monitor layout from GDK and converts it into the client's IScreen and IRectangle
 * shapes, so other code can place windows without using GDK types. GetAllScreens lists the default
 * display's monitors, sorted by default left to right and then top to bottom. GetDestinationScreen
 * maps a DisplayMonitor choice onto that list and falls back to the primary monitor.
 * MoveToDisplayMonitor uses that result to move a client window to the chosen screen's top-left
 * corner. The class has no fields, so monitor data is read afresh on every call.
 */
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Core;
    using Gdk;
    using Rectangle = Core.IRectangle;
    using Managers;

    public class ScreenHelperService : IScreenHelperService
    {
        #region private classes

        /// <summary>
        /// A read-only snapshot: its get-only properties are set once in a constructor and never
        /// change afterwards.
        /// </summary>
        private class ConvertedScreen : IScreen
        {
            public ConvertedScreen(ConvertedRectangle bounds, bool isPrimary, ConvertedRectangle workingArea)
            {
                Bounds = bounds;
                Primary = isPrimary;
                WorkingArea = workingArea;
            }

            /// <summary>
            /// Copies Geometry one field at a time, while the work area goes through the
            /// ConvertedRectangle(Gdk.Rectangle) constructor. Both paths fill the same eight
            /// fields.
            /// </summary>
            public ConvertedScreen(Monitor monitor)
            {
                Bounds = new ConvertedRectangle
                {
                    Bottom = monitor.Geometry.Bottom,
                    Height = monitor.Geometry.Height,
                    Left = monitor.Geometry.Left,
                    Right = monitor.Geometry.Right,
                    Top = monitor.Geometry.Top,
                    Width = monitor.Geometry.Width,
                    X = monitor.Geometry.X,
                    Y = monitor.Geometry.Y
                };
                Primary = monitor.IsPrimary;
                WorkingArea = new ConvertedRectangle(monitor.Workarea);
            }
            public Rectangle Bounds { get; }
            public bool Primary { get; }
            public Rectangle WorkingArea { get; }
        }

        /// <summary>
        /// Because of the using alias, Rectangle here means Core.IRectangle, so this class
        /// implements that interface. GDK's own type has to be written out in full as
        /// Gdk.Rectangle.
        /// </summary>
        private class ConvertedRectangle : Rectangle
        {
            public ConvertedRectangle()
            {
            }

            public ConvertedRectangle(Gdk.Rectangle rectangle)
            {
                Bottom = rectangle.Bottom;
                Height = rectangle.Height;
                Left = rectangle.Left;
                Right = rectangle.Right;
                Top = rectangle.Top;
                Width = rectangle.Width;
                X = rectangle.X;
                Y = rectangle.Y;
            }

            /// <summary>
            /// Public setters let object initializers fill these properties field by field. GDK's
            /// integer values are widened to double when assigned.
            /// </summary>
            public double Bottom { get; set; }
            public double Height { get; set; }
            public double Left { get; set; }
            public double Right { get; set; }
            public double Top { get; set; }
            public double Width { get; set; }
            public double X {get; set;}
            public double Y {get; set;}
        }
        #endregion

        public string ServiceName => nameof(ScreenHelperService);

        /// <summary>
        /// Collects each monitor through GetNMonitors and GetMonitor, then wraps each handle in a
        /// new Monitor. With sorting, monitors at Left 1920/Top 0 and Left 0/Top 0 come out with
        /// the Left 0 monitor first. If there are no monitors, the result is an empty array.
        /// </summary>
        public Monitor[] GetAllScreens(bool sorted = true)
        {
            var monitors = new List<Monitor>();
            var display = Display.Default;
            var numberOfMonitors = display.GetNMonitors();

            for (var i = 0; i < numberOfMonitors; i++)
            {
                monitors.Add(display.GetMonitor(i));
            }

            IEnumerable<Monitor> screens = monitors.Select(s => new Monitor(s.Handle));

            if (sorted)
            {
                screens = screens.OrderBy(s => s.Geometry.Left).ThenBy(s => s.Geometry.Top);
            }

            return screens.ToArray();
        }

        /// <summary>
        /// SameAsRdm returns early, using the main window's monitor without listing the screens.
        /// </summary>
        public IScreen GetDestinationScreen(DisplayMonitor displayMonitor)
        {
            if (displayMonitor == DisplayMonitor.SameAsRdm)
            {
                return GetMainDestinationScreen();
            }
            var screens = GetAllScreens();
            if (screens == null)
            {
                return null;
            }

            // iScreens keeps the sorted order of screens, so DisplayN counts from the left. With
            // monitors at Left 0, 1920 and 3840, Display2 is the one at 1920.
            var iScreens = new ConvertedScreen[screens.Length];

            for (var i = 0; i < screens.Length; i++)
            {
                var screen = screens[i];
                iScreens[i] = new ConvertedScreen(new ConvertedRectangle
                    {
                        Bottom = screen.Geometry.Bottom,
                        Height = screen.Geometry.Height,
                        Left = screen.Geometry.Left,
                        Right = screen.Geometry.Right,
                        Top = screen.Geometry.Top,
                        Width = screen.Geometry.Width,
                        X = screen.Geometry.X,
                        Y = screen.Geometry.Y
                    },
                    screen.IsPrimary,
                    new ConvertedRectangle(screen.Workarea));
            }

            // If no monitor is flagged primary, the first screen in sorted order stands in as
            // primary.
            var iPrimaryScreen = iScreens.FirstOrDefault(s => s.Primary) ?? iScreens[0];

            // CurrentConnection is replaced by the saved default and then goes through the checks
            // below. If that default is itself SameAsRdm or CurrentConnection, no branch matches
            // and the primary screen is returned.
            if (displayMonitor == DisplayMonitor.CurrentConnection)
            {
                displayMonitor = Managers.OptionManager.Options.DefaultDisplayMonitor;
            }

            if (displayMonitor == DisplayMonitor.Primary)
            {
                return iPrimaryScreen;
            }

            // The secondary screen is taken from a fresh, unsorted listing: the first non-primary
            // monitor, or else the second one in GDK order. On a single monitor this branch is
            // skipped and the primary screen is returned.
            if (displayMonitor == DisplayMonitor.Secondary && screens.Length > 1)
            {
                var main = GetAllScreens(false).FirstOrDefault(s => !s.IsPrimary) ?? GetAllScreens(false)[1];
                var screen = new ConvertedScreen(new ConvertedRectangle
                    {
                        Bottom = main.Geometry.Bottom,
                        Height = main.Geometry.Height,
                        Left = main.Geometry.Left,
                        Right = main.Geometry.Right,
                        Top = main.Geometry.Top,
                        Width = main.Geometry.Width,
                        X = main.Geometry.X,
                        Y = main.Geometry.Y
                    },
                    main.IsPrimary,
                    new ConvertedRectangle(main.Workarea));
                return screen;
            }

            // Each DisplayN case returns the Nth sorted screen only when at least N monitors
            // exist. For example, Display3 on two monitors breaks out of the switch and gets the
            // primary screen.
            switch (displayMonitor)
            {
                case DisplayMonitor.Display1:
                    if (screens.Length > 0)
                    {
                        return iScreens[0];
                    }

                    break;
                case DisplayMonitor.Display2:
                    if (screens.Length > 1)
                    {
                        return iScreens[1];
                    }
                    break;
                case DisplayMonitor.Display3:
                    if (screens.Length > 2)
                    {
                        return iScreens[2];
                    }

                    break;
                case DisplayMonitor.Display4:
                    if (screens.Length > 3)
                    {
                        return iScreens[3];
                    }

                    break;
                case DisplayMonitor.Display5:
                    if (screens.Length > 4)
                    {
                        return iScreens[4];
                    }
                    break;
                case DisplayMonitor.Display6:
                    if (screens.Length > 5)
                    {
                        return iScreens[5];
                    }

                    break;
            }

            return iPrimaryScreen;
        }

        /// <summary>
        /// If the main window, or its screen, is missing, this uses the primary monitor of
        /// DisplayManager's default display. Otherwise it uses the monitor that holds the main
        /// window.
        /// </summary>
        public IScreen GetMainDestinationScreen()
        {
            if (UIManager.FrmMain.GetMainWindow() == null || UIManager.FrmMain.GetMainWindow().Screen == null)
            {
                return new ConvertedScreen(DisplayManager.Get().DefaultDisplay.GetPrimaryMonitor());
            }

            return new
                ConvertedScreen(DisplayManager.Get().DefaultDisplay.GetMonitorAtWindow(UIManager.FrmMain.GetMainWindow()));
        }

        /// <summary>
        /// Only windows of type Client.Window are moved; any other IWindow is left alone. The
        /// screen is looked up through Kernel.ScreenHelperService rather than this instance. The
        /// bounds' X and Y are cast to int, and the window is moved only, not resized. A null
        /// screen leaves the window where it is.
        /// </summary>
        public void MoveToDisplayMonitor(IWindow window, DisplayMonitor displayMonitor)
        {
            if (window is Client.Window clientWindow)
            {
                var screen = Kernel.ScreenHelperService.GetDestinationScreen(displayMonitor);
                if (screen == null)
                {
                    return;
                }
                clientWindow.NativeWindow.Move((int)screen.Bounds.X, (int)screen.Bounds.Y);
            }
        }
    }
}
