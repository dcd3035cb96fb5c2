/*
 * Base for dashboard cards. The title is shown in the header, and an optional URL becomes an
 * external-link button.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public abstract class HtmlDashboardPanel
	{
		public string Title { get; set; }

		public string Url { get; set; }

		protected HtmlDashboardPanel(string title, bool visible = true, string url = null)
		{
			Title = title;
			Url = url;
		}
	}
}
