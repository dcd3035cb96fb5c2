namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>How entries read from a file are added to the data source.</summary>
    public class ImportParameter
    {
        /// <summary>Give the imported entries new IDs (so that importing twice makes copies).</summary>
        public bool GenerateNewIDs { get; set; } = true;

        /// <summary>Entries whose ID already exists replace the existing ones (only when IDs are kept).</summary>
        public bool ReplaceExisting { get; set; }
    }
}
