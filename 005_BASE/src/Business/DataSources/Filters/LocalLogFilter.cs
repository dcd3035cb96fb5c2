using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.Filters
{
    // How a date range of a log filter reads: between the two dates, or before, after or on the first one.
    public enum DateRangeSelectionType
    {
        Between = 0,
        Before = 1,
        After = 2,
        On = 3,
    }

    /// <summary>Which records of the local application log a deletion takes: kinds (all when empty) and dates.</summary>
    public class LocalLogFilter
    {
        public DateTime? EndDate { get; set; }

        public DateTime? StartDate { get; set; }

        public List<LocalLogType> Type { get; } = new List<LocalLogType>();
    }
}
