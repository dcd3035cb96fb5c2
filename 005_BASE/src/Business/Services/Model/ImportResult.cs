using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>What an import added to the data source, and the entries it could not add.</summary>
    public class ImportResult
    {
        public List<Connection> Imported { get; } = new List<Connection>();

        public List<string> Errors { get; } = new List<string>();

        public bool Canceled { get; set; }

        public int Count => this.Imported.Count;

        public bool Success => !this.Canceled && this.Errors.Count == 0;
    }
}
