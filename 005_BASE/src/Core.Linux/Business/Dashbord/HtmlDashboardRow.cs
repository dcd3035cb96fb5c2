/*
 * A row of panels rendered in order inside one grid section. The params array is copied into a
 * list.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class HtmlDashboardRow
	{
		public HtmlDashboardRow(params HtmlDashboardPanel[] panels)
		{
			Panels = new List<HtmlDashboardPanel>(panels);
		}

		public List<HtmlDashboardPanel> Panels { get; set; }
	}
}
