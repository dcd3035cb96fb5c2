/*
 * Describes the password analyzer report: a fixed report ID, its type, a localized name, an SVG
 * icon and the general audit category.
 */
using System;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PasswordAnalyzerReportDescriptor : ReportDescriptor
    {
        /// <summary>
        /// Parsed by the Guid constructor, so this must remain a valid GUID string or construction
        /// throws.
        /// </summary>
        public const string REPORT_ID = "E3CF99F5-1027-47A5-9760-3EDDF4D196A6";

        public PasswordAnalyzerReportDescriptor()
        {
            ReportID = new Guid(REPORT_ID);
            ReportType = ReportType.PasswordAnalyser; 
            Name = BusinessResources.ReportType_PasswordAnalyzer;
            SvgName = SvgNames.PasswordAnalyser;
            Category = ReportCategory.GeneralAudit;
        }
    }
}
