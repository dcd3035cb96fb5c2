using System;

namespace Client.Helpers
{
    /// <summary>Colours of GTK colour buttons as the options keep them.</summary>
    public static class ColorExtension
    {
        /// <summary>The colour as "#RRGGBB" (the alpha is left out).</summary>
        public static string ToHexColor(this Gdk.RGBA color)
        {
            int Channel(double value) => (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
            return string.Format("#{0:X2}{1:X2}{2:X2}", Channel(color.Red), Channel(color.Green), Channel(color.Blue));
        }
    }
}
