namespace Daldevel.Drawing
{
    /// <summary>Colours as HTML writes them.</summary>
    public static class ColorTranslator
    {
        /// <summary>"#RRGGBB" (the alpha is not part of an HTML colour); empty for no colour.</summary>
        public static string ToHtml(Color color)
        {
            return color == null ? string.Empty : $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }
    }
}
