/*
 * Turns an HtmlDashboardDefinition into a complete HTML page string. The page is written through
 * an HtmlWriter into a memory stream and then decoded as UTF-8. Generate writes the head first:
 * meta tags, a theme-dependent stylesheet from embedded resources, and inline chart and legend
 * CSS. It then writes the body: visible warnings, a header with the title and save/reload buttons,
 * and each row's panels as cards. WritePanel picks the card width and dispatches on the panel
 * subtype to the simple, pie chart or list renderer. Tags are opened with PushTag in using blocks
 * so each closes when its block ends. User text goes through Escape, URLs through attribute
 * encoding, and SVG and image strings are written as raw markup.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class HtmlDashboardGenerator
	{
		public string Generate(HtmlDashboardDefinition definition)
		{
			if (definition != null && definition.Title != null)
			{
				// The title is encoded in place on the caller's object, so WriteHeader writes it
				// without encoding it again. The definition keeps the encoded value afterwards.
				definition.Title = Escape(definition.Title);
			}
			
			using (MemoryStream ms = new MemoryStream())
			using (HtmlWriter writer = new HtmlWriter(ms))
			{
				using (writer.PushTag("html"))
				{
					WriteHead(writer);
					WriteBody(writer, definition);                    
				}

				// The stream is read after the html tag's block has ended, so the closing html tag
				// is part of the result.
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		private static string Escape(string value)
		{
			return HttpUtility.HtmlEncode(value);
		}

		/// <summary>
		/// Any failure loading the resource yields an empty string, so the style block is written
		/// empty instead of the page failing.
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
		/// Invariant culture keeps a '.' decimal separator in SVG attributes. For example, 12.5
		/// stays "12.5" even under a culture that writes "12,5".
		/// </summary>
		private static string ToString(float value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private void WriteBody(HtmlWriter writer, HtmlDashboardDefinition definition)
		{
			// With a null definition the body is omitted and the page holds only the head.
			if (definition == null) return;

			using (writer.PushTag("body"))
			{				
				// A null Warnings array is treated as empty. Null entries and warnings whose Id
				// was hidden are skipped.
				foreach (var w in definition.Warnings ?? new DashboardWarning[] {})
				{
					if (w != null && !DashboardWarningManager.WarningIsHidden(w.Id))
					{
						WriteDashboardOverviewWarning(writer, w);
					}
				} 
				using (writer.PushTag("div", null, "dvl-main-content"))
				using (writer.PushTag("div", null, "page-content-wrapper p-grid p-dir-col p-nogutter"))
				{
					WriteHeader(writer, definition);
					// Rows starts as an empty list, so a definition without rows renders only the
					// header.
					foreach (HtmlDashboardRow row in definition.Rows)
					{
						WriteRow(writer, row);
					}
				}
			}
		}		

		private void WriteBootstrapStyle(HtmlWriter writer)
		{
			using (writer.PushTag("style", "type=\"text/css\""))
			{
				if (UIService.Theme == Theme.Dark)
				{
					writer.WriteLine(GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.black.dashboard.min.css"));
				}
				else
				{					
					writer.WriteLine(GetResourceContent("Daldevel.RemoteDesktopManager.Resources.CSS.dashboard.min.css"));
				}				
			}
		}
		
		private void WriteButtonAction(HtmlWriter writer, string url, string svg)
		{
			// The URL is attribute-encoded, but svg is inserted as-is. Callers must pass markup or
			// text that is already safe to embed.
			writer.WriteLine($"\n                <a href=\"{HttpUtility.HtmlAttributeEncode(url)}\" class=\"ui-button\">\n" + $"                        {svg}\n" + $"                </a>");
		}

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

		private void WriteDashboardOverviewWarning(HtmlWriter writer, DashboardWarning warning)
		{
			using (writer.PushTag("div", null, "overview-warning"))
			{
				using (writer.PushTag("div", null, "info"))
				{
					using (writer.PushTag("span", null, "message"))
					{
						writer.WriteLine(Escape(warning.Message));
					}

					using (writer.PushTag("span", null, "link"))
					{
						// LinkMessage is encoded before being used as the button content, because
						// WriteButtonAction writes that content raw.
						WriteButtonAction(writer, warning.Url, Escape(warning.LinkMessage));
					}

					using (writer.PushTag("span", null, "link"))
					{
						// The hide and remove actions both need the warning Id, so they are
						// skipped when it is blank. The empty span elements are still written.
						if (!string.IsNullOrWhiteSpace(warning.Id))
						{
							WriteButtonAction(writer, ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.DashboardHideWarning, warning.Id), UIResources.lblDontShowThisMessageAgain);
						}
					}
				}

				using (writer.PushTag("span", null, "btnClose"))
				{
					if (!string.IsNullOrWhiteSpace(warning.Id))
					{
						WriteButtonAction(writer, ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.DashboardRemoveWarning, warning.Id),
							$"{ImageResources.GetSvgRaw(SvgNames.Delete, ImagePaletteType.OveriewWarning)}");
					}
				}
			}
		}

		private void WriteEmptyList(HtmlWriter writer)
		{
			using (writer.PushTag("div", null, "empty-container"))
			using (writer.PushTag("div", null, "empty-item-container"))
			{
				using (writer.PushTag("div", null, "icon-container empty-icon-container"))
				{
					// The icon color depends on the current theme: one hex value for Dark and
					// another for any other theme.
					writer.WriteLine(ImageResources.GetSvgRaw(SvgNames.Information, Kernel.UIService.Theme.Equals(Theme.Dark) ? "a7a7a7" : "cfd1d0"));
				}

				using (writer.PushTag("div", null, "description empty-description"))
				using (writer.PushTag("span", null, "empty-message"))
				{
					writer.WriteLine(UIResources.lblNothingToShow);
				}
			}
		}

		/// <summary>
		/// The built-in stylesheet comes before the inline chart CSS. At equal specificity the
		/// later inline rules win.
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
			using (writer.PushTag("div", null, "page-header"))
			using (writer.PushTag("div", null, "ui-toolbar ui-widget ui-widget-header"))
			{
				// A null or empty title falls back to the localized dashboard label.
				if (string.IsNullOrEmpty(definition.Title))
				{
					writer.WriteLine($"<h1>{UIResources.lblDashboard}</h1>");
				}
				else
				{
					writer.WriteLine($"<h1>{definition.Title}</h1>");
				}
				using (writer.PushTag("div"))
				{
					string svg = ImageResources.GetSvgRaw(SvgNames.SaveAs, Kernel.UIService.Theme.Equals(Theme.Dark) ? "a7a7a7" : "cfd1d0");
					// Both buttons link to protocol-handler URIs, so clicking them triggers the
					// save and reload actions rather than navigating.
					WriteButtonAction(writer, ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.DashboardSave), svg);

					svg = ImageResources.GetSvgRaw(SvgNames.Refresh, Kernel.UIService.Theme.Equals(Theme.Dark) ? "a7a7a7" : "cfd1d0");
					WriteButtonAction(writer, ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.DashboardReload), svg);
				}
			}
		}

		private void WriteList(HtmlWriter writer, HtmlDashboardListPanel listPanel)
		{
			// A list with no values shows the "nothing to show" placeholder instead of an empty
			// scroller.
			if (!listPanel.Values.Any())
			{
				WriteEmptyList(writer);
				return;
			}

			using (writer.PushTag("div", null, "container"))
			using (writer.PushTag("div", null, "scroller"))
			{

				foreach (HtmlDashboardListValue value in listPanel.Values)
				{
					using (writer.PushTag("div", null, "wrapper"))
					{
						IDisposable linkDisposable = null;
						if (!string.IsNullOrEmpty(value.Url))
						{
							// The anchor is opened only when the item has a URL. The handle is
							// disposed by hand below so the link wraps the whole item container.
							linkDisposable = writer.PushTag("a", $"href=\"{HttpUtility.HtmlAttributeEncode(value.Url)}\"");
						}

						using (writer.PushTag("div", null, "item-container item-container-link"))
						{
							if (!string.IsNullOrEmpty(value.Image))
							{
								using (writer.PushTag("div", null, "icon-container"))
								{
									// Image is treated as ready-made markup and written without
									// encoding.
									writer.WriteLine(value.Image ?? "");
								}
							}

							using (writer.PushTag("div", null, "description"))
							{
								using (writer.PushTag("div", null, "left"))
								{
									writer.WriteLine("<span class=\"top\">" + Escape(value.Title) + "</span>");
									writer.WriteLine("<span class=\"bottom\">" + Escape(value.Details) + "</span>");
								}

								using (writer.PushTag("div", null, "right"))
								{
									writer.WriteLine("<span class=\"top\">" + Escape(value.Value) + "</span>");
									writer.WriteLine("<span class=\"bottom\">&nbsp;</span>");
								}
							}

							// Approve and deny buttons appear only when the panel enables them.
							// Their images are written raw, like the other button content.
							if (listPanel.ShowApprovalLinks)
							{
								using (writer.PushTag("div"))
								{
									WriteButtonAction(writer, value.ApproveUrl, value.ApproveImage);
									WriteButtonAction(writer, value.DenyUrl, value.DenyImage);
								}
							}
						}

						linkDisposable?.Dispose();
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

		private void WritePanel(HtmlWriter writer, HtmlDashboardPanel panel)
		{
			// Simple panels get the narrower grid classes. Pie chart and list panels get the wider
			// ones.
			var className = panel is HtmlDashboardSimplePanel ? "p-md-6 p-lg-3 p-col-6" : "p-md-12 p-lg-6 p-col-12";

			using (writer.PushTag("div", null, className))
			using (writer.PushTag("div", null, "dashboard-card ui-card ui-widget ui-widget-content ui-corner-all"))
			{
				using (writer.PushTag("div", null, "ui-card-header"))
				{
					using (writer.PushTag("div", null, "title-container"))
					{

						writer.WriteLine("<div style=\"display: flex; align-items: center; overflow: hidden;\"><a class=\"card-title no-link\">" + Escape(panel.Title) + "</a></div>");

						if (!string.IsNullOrEmpty(panel.Url))
						{
							using (writer.PushTag("div"))
							{
								var svg = ImageResources.GetSvgRaw(SvgNames.LinkExternal, Kernel.UIService.Theme.Equals(Theme.Dark) ? "a7a7a7" : "cfd1d0");
								WriteButtonAction(writer, panel.Url, svg);
							}
						}
					}
				}

				using (writer.PushTag("div", null, "ui-card-body"))
				using (writer.PushTag("div", null, "ui-card-content"))
				{
					// A panel subtype not matched here still gets its card header, but its body
					// stays empty.
					switch (panel)
					{
						case HtmlDashboardSimplePanel simplePanel:
							WriteSimplePanel(writer, simplePanel);
							break;
						case HtmlDashboardPieChartPanel pieChartPanel:
							WritePieChart(writer, pieChartPanel);
							break;
						case HtmlDashboardListPanel listPanel:
							WriteList(writer, listPanel);
							break;
					}
				}
			}
		}

		private void WritePieChart(HtmlWriter writer, HtmlDashboardPieChartPanel pieChartPanel)
		{
			using (writer.PushTag("div", "style=\"align-items: center; justify-content: center;\"", "container"))
			using (writer.PushTag("figure", null, "pie-chart p-grid p-nogutter"))
			{
				using (writer.PushTag("svg", "width=\"100%\" height=\"100%\" viewBox=\"0 0 60 60\"", "p-col-7"))
				{
					const int strokeWidth = 11;
					// A radius of 15.9154943092 gives a circumference 2πr of 100 units. Each dash
					// length below can therefore be written directly as a percentage of the ring.
					writer.WriteLine($"<circle class=\"donut-ring\" cx=\"{ 33 }\" cy=\"{ 33 }\" r=\"15.9154943092\" fill=\"transparent\" stroke=\"#d2d2d2\" stroke-width=\"{strokeWidth}\" role=\"presentation\"/>");

					float rotate = 25;
					float total = 0;
					foreach (var value in pieChartPanel.Values)
					{
						// Percent is a fraction, so 0.3 becomes a 30-unit dash followed by a
						// 70-unit gap.
						var percentValue = value.Percent * 100;
						// Each segment is shifted back by the running total so it starts where the
						// previous one ended, plus a fixed 25-unit rotation. Example: values 0.3
						// and 0.5 give offsets 25 and then 100 - 30 + 25 = 95.
						var offset = total.Equals(0) ? rotate : 100 - total + rotate;
						writer.WriteLine($"<circle cx=\"{ 33 }\" cy=\"{ 33 }\" r=\"15.9154943092\" fill=\"transparent\" stroke=\"{ ColorTranslator.ToHtml(value.Color) }\"" +
                                         $" stroke-width=\"{ strokeWidth - 1 }\" stroke-dasharray=\"{ ToString(percentValue) } { ToString(100 - percentValue) }\""
						                 + $" stroke-dashoffset=\"{ ToString(offset) }\" />");
						total += value.Percent * 100;
					}
				}

				using (writer.PushTag("figcaption", null, "p-col-5"))
				using (writer.PushTag("div", null, "legend-list p-grid"))
				{
					// Legend entries follow the same order and colors as the ring segments.
					foreach (HtmlDashboardPieChartValue value in pieChartPanel.Values)
					{
						writer.WriteLine("<div class=\"p-col-12\"><i class=\"legend-item\" style=\"background-color: " + ColorTranslator.ToHtml(value.Color) + ";\"></i>" + Escape(value.Name) + "</div>");
					}
				}
			}
		}

		private void WriteRow(HtmlWriter writer, HtmlDashboardRow row)
		{
			using (writer.PushTag("section", null, "wrapper-content p-col"))
			using (writer.PushTag("div", "style=\"padding-left: 1em; padding-bottom: .2em;\"", "p-grid"))
			{
				foreach (HtmlDashboardPanel panel in row.Panels)
				{
					WritePanel(writer, panel);
				}
			}
		}

		private void WriteSimplePanel(HtmlWriter writer, HtmlDashboardSimplePanel simplePanel)
		{
			// The panel color as a CSS rgb() value, used for the count text.
			string iconColorStyle = $"rgb({simplePanel.Color.R}, {simplePanel.Color.G}, {simplePanel.Color.B});";           

			using (writer.PushTag("div", null, "content no-link"))
			using (writer.PushTag("div", null, "inner-content"))
			{
				if (!string.IsNullOrEmpty(simplePanel.SvgIconName))
				{
					// The built-in SVG icon is tried first. If none is returned, a custom SVG is
					// looked up with the color in hex form. If both are empty, no icon element is
					// written.
					var iconContent = ImageResources.GetSvgRaw(simplePanel.SvgIconName, simplePanel.Color);

					if (string.IsNullOrEmpty(iconContent))
					{
						iconContent = ImageResources.GetCustomSvgRaw(simplePanel.SvgIconName, ImagePaletteManager.ToHex(simplePanel.Color));
					}

					if (!string.IsNullOrEmpty(iconContent))
					{
						using (writer.PushTag("div", null, "body-icon"))
						{
							writer.WriteLine(iconContent);
						}
					}
				}

				using (writer.PushTag("div", null, "item-description"))
				{
					IDisposable anchorDisposable = null;
					if (!string.IsNullOrEmpty(simplePanel.Url))
					{
						anchorDisposable = writer.PushTag("a", $"href=\"{HttpUtility.HtmlAttributeEncode(simplePanel.Url)}\"");
					}

					writer.WriteLine("<span class=\"count\" style=\"color: " + iconColorStyle + "\">" + Escape(simplePanel.Value) + "</span>");

					// The anchor is closed right after the count, so only the value is a link and
					// the category label is not.
					anchorDisposable?.Dispose();

					writer.WriteLine("<span class=\"category-label\">" + Escape(simplePanel.Title) + "</span>");
				}
			}
		}
	}
}
