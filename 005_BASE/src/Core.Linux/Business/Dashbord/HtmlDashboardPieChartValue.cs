/*
 * One chart segment. Percent is a fraction that the generator multiplies by 100, so 0.25 draws a
 * quarter of the ring.
 */
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class HtmlDashboardPieChartValue
	{
		public HtmlDashboardPieChartValue(string name, float percent, Color color)
		{
			Name = name;
			Percent = percent;
			Color = color;
		}

		public Color Color { get; set; }

		public string Name { get; set; }

		public float Percent { get; set; }
	}
}
