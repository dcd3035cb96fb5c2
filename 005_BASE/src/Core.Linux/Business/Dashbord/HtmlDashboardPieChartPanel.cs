/*
 * A card drawn as a donut chart. Each value becomes one ring segment and one legend entry, in list
 * order.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class HtmlDashboardPieChartPanel : HtmlDashboardPanel
	{
		public HtmlDashboardPieChartPanel(string title, string url = null, params HtmlDashboardPieChartValue[] values) : base(title, true, url)
		{
			Values = new List<HtmlDashboardPieChartValue>(values);
		}

		public List<HtmlDashboardPieChartValue> Values { get; set; }
	}
}
