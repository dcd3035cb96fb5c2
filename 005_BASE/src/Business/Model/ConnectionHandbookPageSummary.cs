using System;

namespace Daldevel.RemoteDesktopManager.Business.Connections
{
    // The place of a handbook page among the pages of its entry (name, order, default page), saved apart from its text.
    [Serializable]
    public class ConnectionHandbookPageSummary
    {
        public bool Default { get; set; }

        public string ID { get; set; }

        public string Name { get; set; }

        public int SortPriority { get; set; }
    }
}
