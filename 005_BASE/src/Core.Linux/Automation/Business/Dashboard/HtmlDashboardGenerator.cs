/*
 * Builds a complete HTML dashboard page as a string from a definition made of warnings, a title
 * and rows of panels. Generate opens an html tag on an HtmlWriter over a memory stream, then
 * writes the head and the body. The head holds meta tags, a theme-dependent stylesheet from
 * embedded resources and inline chart styles. The body lists visible warnings, then the header
 * with a download button, then each row's panels, which are dispatched by concrete type to the
 * simple, pie chart or list renderer. Nesting relies on disposing the writer's tag contexts in
 * reverse order, and titles, values and URLs are HTML-encoded while icon SVG markup is written as
 * is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Theme = Daldevel.RemoteDesktopManager.Theme;
using UIService = Daldevel.RemoteDesktopManager.Kernel.UIService;

namespace Core
{
    public class HtmlDashboardGenerator
    {
        /// <summary>
        /// The html tag's using block ends before ToArray, so its closing tag is already in the
        /// stream, and AutoFlush on the writer leaves nothing buffered. The bytes are decoded as
        /// UTF-8, which matches the StreamWriter default encoding.
        /// </summary>
        public string Generate(HtmlDashboardDefinition definition)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new HtmlWriter(memoryStream))
                {
                    using (writer.PushTag("html"))
                    {
                        WriteHead(writer);
                        WriteBody(writer, definition);
                    }

                    return Encoding.UTF8.GetString(memoryStream.ToArray());
                }
            }
        }

        /// <summary>
        /// Encodes markup characters such as &lt; and &amp; so that panel text and URLs cannot
        /// break out of their element or attribute.
        /// </summary>
        private static string Escape(string value) => HttpUtility.HtmlEncode(value);

        /// <summary>
        /// Any failure loading the embedded resource yields an empty string, so the page still
        /// renders with an empty style block instead of throwing.
        /// </summary>
        private static string GetResourceContent(string resourceName)
        {
            try
            {
                return ManifestManager.GetText(resourceName);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator in SVG attributes. Under a
        /// comma-decimal culture, 12.5 would otherwise be written as 12,5, which SVG cannot parse.
        /// </summary>
        private static string ToString(float value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Null warnings are treated as none, and each warning whose id the warning manager reports
        /// as hidden is skipped. Warnings sit above the main content wrapper, and rows follow the
        /// header in definition order.
        /// </summary>
        private void WriteBody(HtmlWriter writer, HtmlDashboardDefinition definition)
        {
            using (writer.PushTag("body"))
            {
                foreach (var warning in definition?.Warnings ?? Array.Empty<DashboardWarning>())
                {
                    if (DashboardWarningManager.WarningIsHidden(warning.Id))
                    {
                        continue;
                    }

                    WriteDashboardOverviewWarning(writer, warning);
                }

                using (writer.PushTag("div", @class: "dvl-main-content"))
                {
                    using (writer.PushTag("div", @class: "page-content-wrapper p-grid p-dir-col p-nogutter"))
                    {
                        WriteHeader(writer, definition);

                        foreach (var row in definition.Rows)
                        {
                            WriteRow(writer, row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dark theme picks the black stylesheet. The early return still runs the using disposal,
        /// so the style tag is closed in both cases.
        /// </summary>
        private void WriteBootstrapStyle(HtmlWriter writer)
        {
            using (writer.PushTag("style", "type=\"text/css\""))
            {
                if (UIService.Theme == Theme.Dark)
                {
                    writer.WriteLine(GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.black.dashboard.min.css"));
                    return;
                }

                writer.WriteLine(GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.dashboard.min.css"));
            }
        }

        /// <summary>
        /// Only the URL is encoded. The svg argument is inserted raw, so callers must pass valid
        /// markup or text they have already escaped.
        /// </summary>
        private void WriteButtonAction(HtmlWriter writer, string url, string svg)
        {
            writer.WriteLine($@"
                <a href=""{Escape(url)}"" class=""ui-button"">
                        {svg}
                </a>");
        }

        /// <summary>
        /// Each PushIndent writes the selector line, indents the declarations and closes with a
        /// brace, forming one CSS rule for the pie chart or its legend.
        /// </summary>
        private void WriteCustomStyle(HtmlWriter writer)
        {
            using (writer.PushTag("style", "type=\"text/css\""))
            {
                using (writer.PushIndent(".pie-chart {", "}"))
                {
                    writer.WriteLine("width: 100%; height: 100%;");
                }

                using (writer.PushIndent(".pie-chart figcaption {", "}"))
                {
                    writer.WriteLine("align-items: center; display: flex;");
                }

                using (writer.PushIndent(".legend-list {", "}"))
                {
                    writer.WriteLine("margin: 0;");
                    writer.WriteLine("padding: 0;");
                    writer.WriteLine("list-style: none;");
                }

                using (writer.PushIndent(".legend-list div {", "}"))
                {
                    writer.WriteLine("padding-bottom: 8px;");
                    writer.WriteLine("white-space: nowrap;");
                }

                using (writer.PushIndent(".legend-item {", "}"))
                {
                    writer.WriteLine("display: inline-block;");
                    writer.WriteLine("width: 1.3em;");
                    writer.WriteLine("height: 1.3em;");
                    writer.WriteLine("border-radius: 50%;");
                    writer.WriteLine("vertical-align: middle;");
                    writer.WriteLine("margin-right: 6px");
                }
            }
        }

        /// <summary>
        /// Renders a warning banner holding the escaped message and a link built from the warning's
        /// Url and link text. Only when the warning has a non-blank id does it also add a
        /// do-not-display link and a close button, each carrying that id in a protocol handler URI.
        /// The link text is escaped here because WriteButtonAction writes its last argument raw.
        /// </summary>
        private void WriteDashboardOverviewWarning(HtmlWriter writer, DashboardWarning warning)
        {
            using (writer.PushTag("div", @class: "overview-warning"))
            {
                using (writer.PushTag("div", @class: "info"))
                {
                    using (writer.PushTag("span", @class: "message"))
                    {
                        writer.WriteLine(Escape(warning.Message));
                    }

                    using (writer.PushTag("span", @class: "link"))
                    {
                        WriteButtonAction(writer, warning.Url, Escape(warning.LinkMessage));
                    }

                    // This span is written even when there is no id, so the banner keeps the same
                    // structure with an empty slot.
                    using (writer.PushTag("span", @class: "link"))
                    {
                        if (!string.IsNullOrWhiteSpace(warning.Id))
                        {
                            WriteButtonAction(writer, $"{ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.SetDoNotDisplay, warning.Id)}", Daldevel.RemoteDesktopManager.Properties.UIResources.lblDontShowThisMessageAgain);
                        }
                    }
                }

                using (writer.PushTag("span", @class: "btnClose"))
                {
                    if (!string.IsNullOrWhiteSpace(warning.Id))
                    {
                        // The close button uses the Delete icon in the old palette rather than the
                        // theme grey used by the other link icons.
                        var deleteButtonSvgIcon = ImageResources.GetSvgRaw(SvgNames.Delete, ImagePaletteType.Old);

                        WriteButtonAction(writer, $"{ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.CloseWarning, warning.Id)}", deleteButtonSvgIcon);
                    }
                }
            }
        }

        private void WriteEmptyList(HtmlWriter writer)
        {
            using (writer.PushTag("div", @class: "empty-container"))
            {
                using (writer.PushTag("div", @class: "empty-item-container"))
                {
                    // The icon grey depends on the theme, using the same two shades as the header
                    // and panel link icons.
                    var icon = ImageResources.GetSvgRaw(SvgNames.Information, UIService.Theme.Equals(Theme.Dark) ? "a7a7a7" : "cfd1d0");

                    using (writer.PushTag("div", @class: "icon-container empty-icon-container"))
                    {
                        writer.WriteLine(icon);
                    }

                    using (writer.PushTag("div", @class: "description empty-description"))
                    {
                        using (writer.PushTag("span", @class: "empty-message"))
                        {
                            writer.WriteLine(UIResources.lblNothingToShow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a #RRGGBB string and ignores alpha. Each byte becomes two uppercase hex digits,
        /// so R 31, G 133, B 235 gives #1F85EB.
        /// </summary>
        private string HtmlNameBuilder(Color color)
        {
            var strList = new List<string>
            {
                color.R.ToString("X2"),
                color.G.ToString("X2"),
                color.B.ToString("X2"),
            };

            var value = "#";

            foreach (var str in strList)
            {
                value += str;
            }

            return value;
        }

        /// <summary>
        /// The custom styles come after the stylesheet so that, at equal specificity, their rules
        /// win in the cascade.
        /// </summary>
        private void WriteHead(HtmlWriter writer)
        {
            using (writer.PushTag("head"))
            {
                WriteMeta(writer);
                WriteBootstrapStyle(writer);
                WriteCustomStyle(writer);
            }
        }

        private void WriteHeader(HtmlWriter writer, HtmlDashboardDefinition definition)
        {
            using (writer.PushTag("div", @class: "page-header"))
            {
                // https://www.primefaces.org/primeflex/page-header/
                using (writer.PushTag("div", @class: "ui-toolbar ui-widget ui-widget-header"))
                {
                    // A null or empty title falls back to the localized Dashboard label, while a
                    // given title is escaped.
                    if (string.IsNullOrEmpty(definition.Title))
                    {
                        writer.WriteLine("<h1>" + UIResources.lblDashboard + "</h1>");
                    }
                    else
                    {
                        writer.WriteLine("<h1>" + Escape(definition.Title) + "</h1>");
                    }

                    var color = UIService.Theme.Equals(Theme.Dark) ? "a7a7a7" : "cfd1d0";
                    var svgIcon = ImageResources.GetSvgRaw(SvgNames.SaveAs, color);

                    // The download action takes no argument, so null is passed to the URI builder.
                    WriteButtonAction(writer, $"{ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.DownloadHtmlDashboard, null)}", svgIcon);
                }
            }
        }

        /// <summary>
        /// An empty list shows a placeholder instead of an empty container.
        /// </summary>
        private void WriteList(HtmlWriter writer, HtmlDashboardListPanel listPanel)
        {
            if (!listPanel.Values.Any())
            {
                WriteEmptyList(writer);
                return;
            }

            using (writer.PushTag("div", @class: "container"))
            {
                using (writer.PushTag("div", @class: "scroller"))
                {
                    foreach (var item in listPanel.Values)
                    {
                        using (writer.PushTag("div", @class: "wrapper"))
                        {
                            // The anchor is opened only when the item has a Url, so it cannot be a
                            // using block. It is disposed by hand after the item container so that
                            // its closing tag wraps the whole item.
                            IDisposable isLink = null;

                            if (!string.IsNullOrEmpty(item.Url))
                            {
                                isLink = writer.PushTag("a", $"href=\"{Escape(item.Url)}\"");
                            }

                            using (writer.PushTag("div", @class: "item-container item-container-link"))
                            {
                                if (!string.IsNullOrEmpty(item.Image))
                                {
                                    using (writer.PushTag("div", @class: "icon-container"))
                                    {
                                        // Image holds SVG markup and is written unescaped.
                                        writer.WriteLine(item.Image ?? "");
                                    }
                                }

                                using (writer.PushTag("div", @class: "description"))
                                {
                                    using (writer.PushTag("div", @class: "left"))
                                    {
                                        writer.WriteLine("<span class=\"top\">" + Escape(item.Title) + "</span>");
                                        writer.WriteLine("<span class=\"bottom\">" + Escape(item.Details) + "</span>");
                                    }

                                    using (writer.PushTag("div", @class: "right"))
                                    {
                                        writer.WriteLine("<span class=\"top\">" + Escape(item.Value) + "</span>");
                                        writer.WriteLine("<span class=\"bottom\">&nbsp;</span>");
                                    }
                                }

                                // Approve and deny buttons are added only when the panel asks for
                                // them, and their images are inserted raw like the other icons.
                                if (listPanel.ShowApprovalLinks)
                                {
                                    using (writer.PushTag("div"))
                                    {
                                        WriteButtonAction(writer, item.ApproveUrl, item.ApproveImage);

                                        WriteButtonAction(writer, item.DenyUrl, item.DenyImage);
                                    }
                                }
                            }

                            if (isLink != null)
                            {
                                isLink.Dispose();
                            }
                        }
                    }
                }
            }
        }

        private void WriteMeta(HtmlWriter writer)
        {
            writer.WriteLine("<meta charset=\"utf-8\">");
            writer.WriteLine("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\">");
            writer.WriteLine("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1, shrink-to-fit=no\">");
        }

        /// <summary>
        /// Chooses a responsive column width by panel type and writes a card header with the
        /// escaped title, plus an external link button when the panel has a Url. It then renders
        /// the body according to the panel's concrete type.
        /// </summary>
        private void WritePanel(HtmlWriter writer, HtmlDashboardPanel panel)
        {
            string columnDiv;

            if (panel is HtmlDashboardSimplePanel)
            {
                // 6 columns : 2 per row | smaller than sm
                // 3 columns : 4 per row | larger than md
                columnDiv = "p-md-6 p-lg-3 p-col-6";
            }
            else
            {
                // 12 col : 1 per row | smaller than sm
                // 6 col : 2 per row | larger than md
                columnDiv = "p-md-12 p-lg-6 p-col-12";
            }

            using (writer.PushTag("div", @class: columnDiv))
            {
                using (writer.PushTag("div", @class: "dashboard-card ui-card ui-widget ui-widget-content ui-corner-all"))
                {
                    using (var headerTag = writer.PushTag("div", @class: "ui-card-header"))
                    {
                        using (writer.PushTag("div", @class: "title-container"))
                        {
                            writer.WriteLine("<div style=\"display: flex; align-items: center\"><a class=\"card-title no-link\">" + Escape(panel.Title) + "</a></div>");

                            if (!string.IsNullOrEmpty(panel.Url))
                            {
                                using (writer.PushTag("div"))
                                {
                                    var color = UIService.Theme.Equals(Theme.Dark) ? "a7a7a7" : "cfd1d0";
                                    var svgIcon = ImageResources.GetSvgRaw(SvgNames.LinkExternal, color);

                                    WriteButtonAction(writer, panel.Url, svgIcon);
                                }
                            }
                        }
                    }

                    using (var bodyTag = writer.PushTag("div", @class: "ui-card-body"))
                    {
                        using (var contentTag = writer.PushTag("div", @class: "ui-card-content"))
                        {
                            // Each return leaves through the nested using blocks, so every open
                            // tag is still closed in order. A panel of any other type gets an
                            // empty content div.
                            if (panel is HtmlDashboardSimplePanel simplePanel)
                            {
                                WriteSimplePanel(writer, simplePanel);

                                return;
                            }

                            if (panel is HtmlDashboardPieChartPanel pieChartPanel)
                            {
                                WritePieChart(writer, pieChartPanel);

                                return;
                            }

                            if (panel is HtmlDashboardListPanel listPanel)
                            {
                                WriteList(writer, listPanel);

                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a donut chart in SVG, with one stroked circle per value, followed by a legend.
        /// </summary>
        private void WritePieChart(HtmlWriter writer, HtmlDashboardPieChartPanel pieChartPanel)
        {
            using (writer.PushTag("div", "style=\"align-items: center; justify-content: center;\"", @class: "container"))
            {
                using (writer.PushTag("figure", @class: "pie-chart p-grid p-nogutter"))
                {
                    using (writer.PushTag("svg", @class: "p-col-7", attributes: "width=\"100%\" height=\"100%\" viewBox=\"0 0 60 60\""))
                    {
                        // A radius of 15.9154943092 gives a circumference of 100, so dash lengths
                        // can be written directly as percentages. This grey ring is one unit wider
                        // than the slices and shows through wherever the slices do not cover it.
                        writer.WriteLine($@"<circle class=""donut-ring"" cx=""33"" cy=""33"" r=""15.9154943092"" fill=""transparent"" stroke=""#d2d2d2"" stroke-width=""{11}"" role=""presentation""/>");

                        // An offset of 25, a quarter of the circumference, moves each dash start
                        // from the default three o'clock position to twelve o'clock.
                        var donutSize = 25f;
                        var total = 0f;

                        foreach (var item in pieChartPanel.Values)
                        {
                            // Percent is a fraction, so 0.3 becomes an arc 30 units long.
                            var currentItemValue = item.Percent * 100;

                            // Each later slice starts where the previous slices ended. For values
                            // 0.3 and 0.5, the first slice gets dasharray 30 70 and offset 25;
                            // total then becomes 30, so the second gets dasharray 50 50 and offset
                            // 100 - 30 + 25 = 95.
                            var dashOffset = total.Equals(0f) ? donutSize : 100 - total + donutSize;

                            writer.WriteLine($@"<circle cx=""33"" cy=""33"" r=""15.9154943092"" fill=""transparent"" stroke=""{HtmlNameBuilder(item.Color)}"" stroke-width=""{10}"" stroke-dasharray=""{ToString(currentItemValue)} {ToString(100 - currentItemValue)}"" stroke-dashoffset=""{ToString(dashOffset)}"" />");

                            // Running total in the same 0 to 100 units, used for the next slice's
                            // offset.
                            total += item.Percent * 100;
                        }
                    }

                    using (writer.PushTag("figcaption", @class: "p-col-5"))
                    {
                        using (writer.PushTag("div", @class: "legend-list p-grid"))
                        {
                            // The legend repeats the values in the same order, so each swatch
                            // color matches its slice; names are escaped.
                            foreach (var item in pieChartPanel.Values)
                            {
                                writer.WriteLine($"<div class=\"p-col-12\"><i class=\"legend-item\" style=\"background-color: {HtmlNameBuilder(item.Color)};\"></i>{Escape(item.Name)}</div>");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each row is a grid section whose panels are written in list order and wrap according to
        /// their column classes.
        /// </summary>
        private void WriteRow(HtmlWriter writer, HtmlDashboardRow row)
        {
            using (writer.PushTag("section", @class: "wrapper-content p-col"))
            {
                using (writer.PushTag("div", "style=\"padding-left: 1em; padding-bottom: .2em;\"", @class: "p-grid"))
                {
                    foreach (var panel in row.Panels)
                    {
                        WritePanel(writer, panel);
                    }
                }
            }
        }

        /// <summary>
        /// The rgb() string already ends in a semicolon, so it can be appended straight into the
        /// style attribute.
        /// </summary>
        private void WriteSimplePanel(HtmlWriter writer, HtmlDashboardSimplePanel simplePanel)
        {
            var color = $"rgb({simplePanel.Color.R}, {simplePanel.Color.G}, {simplePanel.Color.B});";

            using (writer.PushTag("div", @class: "content no-link"))
            {
                using (writer.PushTag("div", @class: "inner-content"))
                {
                    if (!string.IsNullOrEmpty(simplePanel.SvgIconName))
                    {
                        // The icon name is first looked up among the built-in SVGs, tinted with
                        // the panel color. An empty result falls back to a custom SVG given the
                        // color as hex, and if that is also empty no icon div is written.
                        var svgIcon = ImageResources.GetSvgRaw(simplePanel.SvgIconName, simplePanel.Color);

                        if (string.IsNullOrEmpty(svgIcon))
                        {
                            svgIcon = ImageResources.GetCustomSvgRaw(simplePanel.SvgIconName, ImagePaletteManager.ToHex(simplePanel.Color));
                        }

                        if (!string.IsNullOrEmpty(svgIcon))
                        {
                            using (writer.PushTag("div", @class: "body-icon"))
                            {
                                writer.WriteLine(svgIcon);
                            }
                        }
                    }

                    using (writer.PushTag("div", @class: "item-description"))
                    {
                        // Only the count is wrapped in the link. The anchor is closed by hand
                        // before the category label so that the label stays outside it.
                        IDisposable isLink = null;

                        if (!string.IsNullOrEmpty(simplePanel.Url))
                        {
                            isLink = writer.PushTag("a", $"href=\"{Escape(simplePanel.Url)}\"");
                        }

                        // I need to seperate both component because of the <a/> inside

                        writer.WriteLine("<span class=\"count\" style=\"color: " + color + "\">" + Escape(simplePanel.Value) + "</span>");

                        if (isLink != null)
                        {
                            isLink.Dispose();
                        }

                        writer.WriteLine("<span class=\"category-label\">" + Escape(simplePanel.Title) + "</span>");
                    }
                }
            }
        }
    }
}
