namespace Daldevel.RemoteDesktopManager.Business
{
    // Options of one "open entry" request.
    public class OpenConnectionParameter
    {
        public OpenConnectionParameter()
            : this(OpenConnectionMode.Default)
        {
        }

        public OpenConnectionParameter(OpenConnectionMode mode)
        {
            this.Mode = mode;
            this.WarnOnMultipleOpen = true;
        }

        public OpenConnectionMode Mode { get; set; }

        // Entry to jump to through the opened session (RDM agent / jump host); null when not jumping.
        public Connection Jump { get; set; }

        // True while the data source is not loaded yet (opening from the command line at start-up).
        public bool IsBeforeDataSourceLoad { get; set; }

        // Ask for confirmation when many entries are opened at once.
        public bool WarnOnMultipleOpen { get; set; }

        public OpenConnectionParameter Clone()
        {
            return (OpenConnectionParameter)this.MemberwiseClone();
        }
    }
}
