using System;

namespace Daldevel.RemoteDesktopManager.Business.Connections
{
    // A page of the handbook (markdown documentation) of an entry. Saved as JSON.
    [Serializable]
    public class ConnectionHandbookPage
    {
        public string ID { get; set; } = Guid.NewGuid().ToString();

        public string ConnectionID { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        // Markdown text of the page.
        public string Data { get; set; } = string.Empty;

        // The page shown first.
        public bool Default { get; set; }

        public int SortPriority { get; set; }

        public DateTime CreationDate { get; set; }

        public string CreationUsername { get; set; } = string.Empty;

        public string CreationLoggedUsername { get; set; } = string.Empty;

        public DateTime ModifiedDate { get; set; }

        public string ModifiedUsername { get; set; } = string.Empty;

        public string ModifiedLoggedUsername { get; set; } = string.Empty;

        public override string ToString()
        {
            return this.Name;
        }
    }
}
