/*
 * Keeps a fixed catalog of report descriptors and offers lookups over it, along with a report
 * launch driven by the user. The static constructor builds the catalog once. A report's styling
 * comes from the options: the CSS path stored for a report ID has its variables expanded, and the
 * file is read if it exists.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using Daldevel.RemoteDesktopManager.Business;
	using Daldevel.RemoteDesktopManager.Business.Options;
	using Daldevel.RemoteDesktopManager.Kernel;

	public static class ReportManager
	{
		/// <summary>
		/// Filled only by DefineReports from the static constructor. The public properties return
		/// array copies, so callers cannot add to or remove from this list.
		/// </summary>
		private static readonly List<ReportDescriptor> reports;

		static ReportManager()
		{
			reports = new List<ReportDescriptor>();

			DefineReports();
		}

		#region #Singleton

		public static ReportDescriptor[] CustomizableReports
		{
			get
			{
				return reports.Where(report => report.IsCustomizable).ToArray();
			}
		}

		public static bool IsSupported
		{
			get { return RegistrationManager.IsEnterpriseEdition; }
		}

		public static ReportDescriptor[] Reports
		{
			get
			{
				return reports.ToArray();
			}
		}

		#endregion #Singleton

		#region #Methods

		/// <summary>
		/// Returns an empty string for an empty ID, for a report with no option entry, for an empty
		/// expanded path, or for a missing file. Only the first option entry with a matching ID is
		/// used.
		/// </summary>
		public static string GetOptionReportCSS(Guid reportID)
		{
			if (reportID == Guid.Empty)
			{
				return string.Empty;
			}

			string filename = null;

			foreach (OptionReport optionReport in OptionManager.Options.ReportsArray)
			{
				if (optionReport.ReportID == reportID)
				{
					filename = VariableManager.ExpandVariables(optionReport.CssFilename);
					break;
				}
			}

			if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
			{
				return string.Empty;
			}

			return File.ReadAllText(filename);
		}

		public static ReportDescriptor GetReportDescriptor(Guid reportID)
		{
			foreach (ReportDescriptor report in reports)
			{
				if (report.ReportID == reportID)
				{
					return report;
				}
			}
			return null;
		}

		public static void SelectReport()
		{
			ReportDescriptor descriptor = UIService.ShowSelectReport();
			if (descriptor is null)
			{
				return;
			}
			descriptor.Execute(false);
		}

		private static void DefineReports()
		{
			reports.Add(new CredentialEntryUsageReportDescriptor());
			reports.Add(new VPNEntryUsageReportDescriptor());
			reports.Add(new ConnectionReportDescriptor());
			reports.Add(new PasswordAnalyzerReportDescriptor());
		}

		#endregion #Methods
	}
}
