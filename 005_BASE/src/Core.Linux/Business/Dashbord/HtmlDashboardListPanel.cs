/*
 * A dashboard card that lists items. When ShowApprovalLinks is set, each item gets approve and
 * deny buttons.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class HtmlDashboardListPanel : HtmlDashboardPanel
	{
       
        public HtmlDashboardListPanel(string title, bool showApprovalLinks, params HtmlDashboardListValue[] values) : base(title)
		{
            ShowApprovalLinks = showApprovalLinks;
			// The params array is copied into a new list, so later changes to the array do not
			// affect the panel.
			Values = new List<HtmlDashboardListValue>(values);
		}

		public bool ShowApprovalLinks { get; set; }

		public List<HtmlDashboardListValue> Values { get; set; }
	}
}
