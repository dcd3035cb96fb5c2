namespace Daldevel.RemoteDesktopManager.Business
{
    // The software and hardware inventory of an asset, edited on the entry's asset pages.
    public partial class ConnectionMetaInformation
    {
        /// <summary>
        /// All inventory fields are free text and start empty rather than null.
        /// </summary>
        public string OperatingSystem { get; set; } = string.Empty;

        public string OperatingSystemVersion { get; set; } = string.Empty;

        public string Architecture { get; set; } = string.Empty;

        public string SoftwareNotes { get; set; } = string.Empty;

        public string Manufacturer { get; set; } = string.Empty;

        public string Model { get; set; } = string.Empty;

        public string Processor { get; set; } = string.Empty;

        /// <summary>
        /// Memory and storage are plain text too, so their units are whatever was typed.
        /// </summary>
        public string Memory { get; set; } = string.Empty;

        public string Storage { get; set; } = string.Empty;
    }
}
