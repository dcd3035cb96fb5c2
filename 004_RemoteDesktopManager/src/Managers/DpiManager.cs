using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>Screen resolution: sizes given for 96 dpi scaled to the screen's resolution (GDK's, e.g. Xft.dpi).</summary>
    public static class DpiManager
    {
        private const double DefaultDpi = 96.0;

        /// <summary>The screen's resolution over 96 dpi; 1 when there is no screen or it tells none.</summary>
        public static double ScaleFactor
        {
            get
            {
                double resolution = Gdk.Screen.Default?.Resolution ?? -1;
                return resolution > 0 ? resolution / DefaultDpi : 1.0;
            }
        }

        /// <summary>A size in pixels at 96 dpi scaled to the screen (at least 1).</summary>
        public static int ScaleSize(int size)
        {
            return Math.Max(1, (int)Math.Round(size * ScaleFactor));
        }
    }
}
