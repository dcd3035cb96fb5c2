namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Terminal display and keyboard settings (the application options hold the defaults in such an object).</summary>
    public partial class TerminalConnection
    {
        /// <summary>
        /// These enum properties have no initializer, so new settings hold each enum's value 0.
        /// IsDefault compares against that.
        /// </summary>
        public TerminalBackspaceKeyMode BackspaceKeyMode { get; set; }

        public DefaultBoolean DisableKeypadMode { get; set; }

        /// <summary>The font family; empty for the default terminal font.</summary>
        public string Font { get; set; } = string.Empty;

        /// <summary>The font size in Pango units (1024 per point).</summary>
        public int FontHeight { get; set; }

        public DefaultBoolean InteractiveAuthOnTerminal { get; set; }

        public TerminalKeypadMode KeypadMode { get; set; }

        public TerminalLogOverwriteMode LogOverwriteMode { get; set; }

        public DefaultBoolean ResetScrollOnDisplay { get; set; }
    }
}
