/*
 * Dashboard content: a title, rows of panels rendered in order, and optional warnings shown above
 * them.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class HtmlDashboardDefinition
	{
		public string Title { get; set; }
		public List<HtmlDashboardRow> Rows { get; set; } = new List<HtmlDashboardRow>();
		public DashboardWarning[] Warnings { get; set; }
	}
}
