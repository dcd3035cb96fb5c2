/*
 * Holds the VNC and Apple Remote Desktop settings of an entry, grouped as host and authentication,
 * display, input, and encoding. Defaults come from property initializers: port 5900, the embedded
 * native viewer, Tight encoding, a scaled and shared session, and each modifier key mapped to its
 * left-hand X11 keysym.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// VNC and Apple Remote Desktop settings of an entry: <see cref="Connection.VNC"/>.
    /// </summary>
    public class VNCConnection : BaseEntrySettings
    {
        /// <summary>
        /// 5900 is the usual VNC port for display 0, and Port starts at it.
        /// </summary>
        public const int DefaultPort = 5900;

        public VNCType VNCType { get; set; } = VNCType.Embedded;

        public VNCEmbeddedType VNCEmbeddedType { get; set; } = VNCEmbeddedType.Native;

        public string Host { get; set; }

        public int Port { get; set; } = DefaultPort;

        /// <summary>VNC password.</summary>
        public string Password { get; set; }

        /// <summary>User name of the account logon (MS-Logon / ARD).</summary>
        public string MsUser { get; set; }

        public string MsDomain { get; set; }

        public string MsPassword { get; set; }

        public VNCAuthentificationType AuthentificationType { get; set; } = VNCAuthentificationType.Default;

        public string ProxyHost { get; set; }

        // Display
        public bool Scaled { get; set; } = true;

        public bool ViewOnly { get; set; }

        public bool RequestSharedSession { get; set; } = true;

        public VNCColorDepth ScreenColorDepth { get; set; } = VNCColorDepth.Default;

        public VNCSelectDisplayMode SelectDisplayMode { get; set; } = VNCSelectDisplayMode.None;

        /// <summary>
        /// Nothing here checks this index against SelectDisplayMode or the number of remote
        /// displays.
        /// </summary>
        public int SelectDisplayIndex { get; set; }

        public ARDSessionSelectRequestType ARDSessionSelectRequestType { get; set; } = ARDSessionSelectRequestType.ASK;

        // Input
        public bool DisableClipboard { get; set; }

        public bool EmulateThreeButton { get; set; }

        public bool SwapMouseButtons { get; set; }

        public bool TrackMouseMovement { get; set; } = true;

        public VNCCursorMode MouseCursorMode { get; set; } = VNCCursorMode.Local;

        /// <summary>
        /// These four defaults map each local modifier to the left-hand variant of its keysym, for
        /// example Alt to XK_Alt_L.
        /// </summary>
        public VNCKeySymbol AltKeySymbol { get; set; } = VNCKeySymbol.XK_Alt_L;

        public VNCKeySymbol CtrlKeySymbol { get; set; } = VNCKeySymbol.XK_Control_L;

        public VNCKeySymbol ShiftKeySymbol { get; set; } = VNCKeySymbol.XK_Shift_L;

        public VNCKeySymbol WindowskeySymbol { get; set; } = VNCKeySymbol.XK_Win_L;

        // Encoding
        public VNCEncoding PreferredEncoding { get; set; } = VNCEncoding.Tight;

        /// <summary>Compression level, 0 (fast) to 9 (best).</summary>
        public int CustomCompressionLevel { get; set; } = 6;

        /// <summary>JPEG quality level, 0 (poor) to 9 (best).</summary>
        public int JPEGCompressionLevel { get; set; } = 6;
    }
}
