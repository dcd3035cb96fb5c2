/*
 * Holds the data a dashboard page is built from: a definition with an optional title, warnings and
 * rows, where each row holds panels. Panels share a title and an optional link, and come as simple
 * value tiles with an icon and color, pie charts of named fractional values, or lists of items
 * with optional approve and deny actions. Where no color is given, the simple panel and list item
 * constructors use the same blue, RGB 31, 133, 235.
 */
using System.Collections.Generic;

namespace Core
{
    public abstract class HtmlDashboardPanel
    {
        protected HtmlDashboardPanel(string title, bool visible = true, string url = null)
        {
            Title = title;
            Url = url;
        }

        public string Title { get; set; }

        public string Url { get; set; }
    }

    public class HtmlDashboardSimplePanel : HtmlDashboardPanel
    {
        /// <summary>
        /// Value is stored as its string form, and a null value stays null.
        /// </summary>
        public HtmlDashboardSimplePanel(string title, string svgIconName, object value, Daldevel.Drawing.Color color = null, string url = null)
            : base(title, true, url)
        {
            Value = value?.ToString();
            SvgIconName = svgIconName;
            Color = color ?? Daldevel.Drawing.Color.FromArgb(31, 133, 235);
        }
        public string Value { get; set; }
        public string SvgIconName { get; set; }
        public Daldevel.Drawing.Color Color { get; set; }
    }

    public class HtmlDashboardRow
    {
        /// <summary>
        /// The params array is copied into a new list, so calling with no panels gives an empty
        /// row.
        /// </summary>
        public HtmlDashboardRow(params HtmlDashboardPanel[] panels)
        {
            Panels = new List<HtmlDashboardPanel>(panels);
        }

        public List<HtmlDashboardPanel> Panels { get; set; }
    }

    public class HtmlDashboardDefinition
    {
        public string Title { get; set; }

        /// <summary>
        /// Starts as an empty list, so a definition with no rows still renders its header.
        /// </summary>
        public List<HtmlDashboardRow> Rows { get; set; } = new List<HtmlDashboardRow>();

        /// <summary>
        /// May be left null, in which case the generator writes no warnings.
        /// </summary>
        public DashboardWarning[] Warnings { get; set; }
    }

    public class DashboardWarning
    {
        /// <summary>
        /// Checked against the hidden warnings and carried in the do-not-display and close URIs. A
        /// blank id means those two buttons are left out.
        /// </summary>
        public string Id { get; set; }

        public string LinkMessage { get; set; }

        public string Message { get; set; }

        public object Tag { get; set; }

        public string Url { get; set; }
    }

    public class HtmlDashboardPieChartPanel : HtmlDashboardPanel
    {
        public HtmlDashboardPieChartPanel(string title, string url = null, params HtmlDashboardPieChartValue[] values)
            : base(title, true, url)
        {
            Values = new List<HtmlDashboardPieChartValue>(values);
        }

        public List<HtmlDashboardPieChartValue> Values { get; set; }
    }

    public class HtmlDashboardPieChartValue
    {
        public HtmlDashboardPieChartValue(string name, float percent, Daldevel.Drawing.Color color)
        {
            Name = name;
            Percent = percent;
            Color = color;
        }

        public Daldevel.Drawing.Color Color { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// A fraction of the whole that the generator multiplies by 100, so 0.25 draws a quarter of
        /// the ring.
        /// </summary>
        public float Percent { get; set; }
    }

    public class HtmlDashboardListPanel : HtmlDashboardPanel
    {
        /// <summary>
        /// List panels pass no Url, so their card never shows an external link button.
        /// </summary>
        public HtmlDashboardListPanel(string title, bool showApprovalLinks, params HtmlDashboardListValue[] values)
    : base(title, true, null)
        {
            ShowApprovalLinks = showApprovalLinks;
            Values = new List<HtmlDashboardListValue>(values);
        }

        public bool ShowApprovalLinks { get; set; }

        public List<HtmlDashboardListValue> Values { get; set; }
    }

    public class HtmlDashboardListValue
    {
        public HtmlDashboardListValue(string title, string value = null, string details = null, string url = null, string image = null, Daldevel.Drawing.Color color = null, string approveImage = null, string denyImage = null, string approveUrl = null, string denyUrl = null)
        {
            Title = title;
            Value = value;
            Details = details;
            Color = color ?? Daldevel.Drawing.Color.FromArgb(31, 133, 235);
            Image = image;
            Url = url;
            ApproveImage = approveImage;
            DenyImage = denyImage;
            ApproveUrl = approveUrl;
            DenyUrl = denyUrl;
        }

        public string ApproveImage { get; set; }

        public string ApproveUrl { get; set; }

        public Daldevel.Drawing.Color Color { get; set; }

        public string DenyImage { get; set; }

        public string DenyUrl { get; set; }

        public string Details { get; set; }

        /// <summary>
        /// SVG markup that the generator writes unescaped, as it does ApproveImage and DenyImage.
        /// </summary>
        public string Image { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public string Value { get; set; }
    }
}
