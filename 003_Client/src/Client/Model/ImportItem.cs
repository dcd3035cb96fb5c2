namespace RemoteDesktopManager.AddOn
{
    /// <summary>An entry offered for import: what the import list shows of it, and the entry itself in Tag.</summary>
    public class ImportItem
    {
        /// <summary>The entries of the data source that already point at the same host, as text.</summary>
        public string ExistList { get; set; } = string.Empty;

        public string Group { get; set; } = string.Empty;

        public string Host { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public object Tag { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
