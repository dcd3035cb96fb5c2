namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class HtmlDashboardSimplePanel
    {
        /// <summary>A panel in the given accent colour (a System.Drawing colour; none: the default blue).</summary>
        public HtmlDashboardSimplePanel(string title, string svgIconName, object value, System.Drawing.Color? accentColor, string url = null)
            : this(title, svgIconName, value, accentColor.HasValue ? Daldevel.Drawing.Color.FromArgb(accentColor.Value.A, accentColor.Value.R, accentColor.Value.G, accentColor.Value.B) : null, url)
        {
        }
    }
}
