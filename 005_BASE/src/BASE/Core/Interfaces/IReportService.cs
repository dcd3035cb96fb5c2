/*
 * Looks up a report's ReportDescriptor and its option CSS, both by the report's Guid.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IReportService : IService
    {
        string GetOptionReportCSS(Guid reportID);
        ReportDescriptor GetReportDescriptor(Guid reportID);
    }
}
