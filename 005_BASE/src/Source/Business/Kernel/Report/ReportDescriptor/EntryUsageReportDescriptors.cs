/*
 * Describes three customizable reports: two of entry usage and one of general audit. Each has a
 * fixed id, a report type, a localized name, an icon and a category. All of this is set in the
 * constructors.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Which entries use each credential entry.</summary>
    public class CredentialEntryUsageReportDescriptor : ReportDescriptor
    {
        /// <summary>
        /// The constructor parses this into ReportID, so it must stay valid Guid text, or new Guid
        /// throws FormatException.
        /// </summary>
        public const string REPORT_ID = "4F5E1D2C-8B7A-4C3D-9E6F-1A2B3C4D5E61";

        public CredentialEntryUsageReportDescriptor()
        {
            this.ReportID = new Guid(REPORT_ID);
            this.ReportType = ReportType.CredentialEntryUsage;
            this.Name = BusinessResources.ReportType_CredentialEntryUsage;
            this.SvgName = SvgNames.Report;
            this.Category = ReportCategory.EntryUsage;
            // IsCustomizable is set to true on every descriptor in this file.
            this.IsCustomizable = true;
        }
    }

    /// <summary>Which entries open each VPN entry.</summary>
    public class VPNEntryUsageReportDescriptor : ReportDescriptor
    {
        public const string REPORT_ID = "4F5E1D2C-8B7A-4C3D-9E6F-1A2B3C4D5E62";

        public VPNEntryUsageReportDescriptor()
        {
            this.ReportID = new Guid(REPORT_ID);
            this.ReportType = ReportType.VPNEntryUsage;
            this.Name = BusinessResources.ReportType_VPNEntryUsage;
            this.SvgName = SvgNames.Report;
            this.Category = ReportCategory.EntryUsage;
            this.IsCustomizable = true;
        }
    }

    /// <summary>The entries of the data source with their type, folder and host.</summary>
    public class ConnectionReportDescriptor : ReportDescriptor
    {
        public const string REPORT_ID = "4F5E1D2C-8B7A-4C3D-9E6F-1A2B3C4D5E63";

        public ConnectionReportDescriptor()
        {
            this.ReportID = new Guid(REPORT_ID);
            this.ReportType = ReportType.Connection;
            this.Name = BusinessResources.ReportType_Connection;
            this.SvgName = SvgNames.Report;
            // Unlike the two usage reports above, this one is filed under general audit.
            this.Category = ReportCategory.GeneralAudit;
            this.IsCustomizable = true;
        }
    }
}
