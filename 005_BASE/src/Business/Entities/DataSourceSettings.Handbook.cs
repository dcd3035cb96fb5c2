using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class DataSourceSettings
    {
        /// <summary>The style sheets the documentation (handbook) pages of the data source are shown with; the first one applies.</summary>
        public HandbookStyleSheet[] HandbookStyleSheets { get; set; } = new HandbookStyleSheet[0];
    }

    /// <summary>A CSS style sheet for the documentation pages.</summary>
    [Serializable]
    public class HandbookStyleSheet
    {
        /// <summary>
        /// The style sheet's CSS text. It starts empty, not null.
        /// </summary>
        public string Data { get; set; } = string.Empty;

        /// <summary>
        /// The label of the style sheet. It also starts empty rather than null.
        /// </summary>
        public string Name { get; set; } = string.Empty;
    }
}
