namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Light or dark page colours of an HTML overview.</summary>
    public enum HtmlExportAppearance
    {
        Light = 0,
        Dark = 1,
    }

    /// <summary>How entries are rendered to HTML (overview pages, dashboards, exports).</summary>
    public class HtmlExportParameters
    {
        public HtmlExportAppearance Appearance { get; set; }

        public HtmlExportMode Mode { get; set; }

        /// <summary>Whether the entry's state (status, expiration, check-out) is shown above its details.</summary>
        public bool ShowState { get; set; }
    }
}
