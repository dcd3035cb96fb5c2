/*
 * A card showing one value with an optional SVG icon and link. The value is stored as
 * value?.ToString(), so a null stays null. The color defaults to a fixed RGB value when none is
 * given.
 */
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
	public partial class HtmlDashboardSimplePanel : HtmlDashboardPanel
	{
		public HtmlDashboardSimplePanel(string title, string svgIconName, object value, Color color = null, string url = null)
			: base(title, true, url)
		{
			Value = value?.ToString();
			SvgIconName = svgIconName;
			Color = color ?? Color.FromArgb(31, 133, 235);
		}

		public string Value { get; set; }

		public string SvgIconName { get; set; }

		public Color Color { get; set; }
	}
}
