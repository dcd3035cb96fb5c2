/*
 * Banner data. A non-blank Id enables the hide and remove actions, and Url backs the link.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class DashboardWarning
	{
		public string Id { get; set; }
		public string Message { get; set; }
		public string LinkMessage { get; set; }
		public string Url { get; set; }
		public object Tag { get; set; }
	}
}
