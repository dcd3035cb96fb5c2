using System;
using System.Collections.Generic;
using Daldevel.Analytics.EventInfos.DataSource;

namespace Daldevel.Analytics
{
    /// <summary>
    /// Usage events (which data source kinds are used, with how many entries). Kept in memory for this run only:
    /// nothing is sent anywhere.
    /// </summary>
    public static class AnalyticsManager
    {
        private static readonly List<DataSourceEventInfo> dataSourceEvents = new List<DataSourceEventInfo>();

        public static IReadOnlyList<DataSourceEventInfo> DataSourceEvents
        {
            get
            {
                lock (dataSourceEvents)
                {
                    return dataSourceEvents.ToArray();
                }
            }
        }

        public static void AddDataSourceEvent(DataSourceEventInfo info)
        {
            if (info == null)
            {
                return;
            }

            lock (dataSourceEvents)
            {
                dataSourceEvents.Add(info);
            }
        }
    }
}

namespace Daldevel.Analytics.EventInfos.DataSource
{
    /// <summary>A data source was loaded: its kind and number of entries.</summary>
    public class DataSourceEventInfo
    {
        public DataSourceEventInfo(string dataSourceType, int numberOfConnections)
        {
            DataSourceType = dataSourceType;
            NumberOfConnections = numberOfConnections;
            DateUtc = DateTime.UtcNow;
        }

        public string DataSourceType { get; }

        public int NumberOfConnections { get; }

        public DateTime DateUtc { get; }
    }
}
