/*
 * Looks up report data by report Guid through ReportManager, namely the report's CSS option string
 * and its descriptor. Nothing is stored in this class between calls.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
	public class ReportService : IReportService
	{
		#region IReportService members

		public string ServiceName { get { return "ReportService"; } }
		public string GetOptionReportCSS(System.Guid reportID)
		{
			return Managers.ReportManager.GetOptionReportCSS(reportID);
		}
		public Business.ReportDescriptor GetReportDescriptor(System.Guid reportID)
		{
			return Managers.ReportManager.GetReportDescriptor(reportID);
		}
		#endregion

	}
}
