namespace Daldevel.RemoteDesktopManager
{
    /// <summary>Client used to open a VNC entry.</summary>
    public enum VNCType
    {
        Embedded = 0,
        Remmina = 1,
        Vinagre = 2,
        TigerVNC = 3,
        TightVNC = 4,
        RealVNC = 5,
    }

    /// <summary>Engine of the embedded VNC view.</summary>
    public enum VNCEmbeddedType
    {
        Default = 0,
        Native = 1,
    }

    public enum VNCColorDepth
    {
        Default = 0,
        Bits32 = 1,
        Bits16 = 2,
        Bits8 = 3,
        GreyScale = 4,
    }

    public enum VNCCursorMode
    {
        Local = 0,
        Remote = 1,
        Dot = 2,
        None = 3,
    }

    public enum VNCEncoding
    {
        Raw = 0,
        CopyRect = 1,
        RRE = 2,
        CoRRE = 3,
        Hextile = 4,
        Zlib = 5,
        ZlibHex = 6,
        Tight = 7,
        ZRLE = 8,
        ZYWRLE = 9,
        Ultra = 10,
    }

    public enum VNCAuthentificationType
    {
        Default = 0,
        None = 1,
        VncPassword = 2,
        ARD = 3,
        MSLogon = 4,
        Tight = 5,
    }

    /// <summary>Which remote display a VNC/ARD session shows.</summary>
    public enum VNCSelectDisplayMode
    {
        None = 0,
        All = 1,
        Display = 2,
    }

    /// <summary>What an Apple Remote Desktop session asks for when someone is logged on the remote Mac.</summary>
    public enum ARDSessionSelectRequestType
    {
        ASK = 0,
        ATTACH = 1,
        CREATE = 2,
    }

    /// <summary>X11 key symbols (keysym values) that local modifier keys can be mapped to.</summary>
    public enum VNCKeySymbol
    {
        NOTHING = 0,
        XK_BackSpace = 0xff08,
        XK_Return = 0xff0d,
        XK_Pause = 0xff13,
        XK_Escape = 0xff1b,
        XK_Home = 0xff50,
        XK_Page_Up = 0xff55,
        XK_Page_Down = 0xff56,
        XK_Insert = 0xff63,
        XK_Break = 0xff6b,
        XK_F1 = 0xffbe,
        XK_F2 = 0xffbf,
        XK_F3 = 0xffc0,
        XK_F4 = 0xffc1,
        XK_F5 = 0xffc2,
        XK_F6 = 0xffc3,
        XK_F7 = 0xffc4,
        XK_F8 = 0xffc5,
        XK_F9 = 0xffc6,
        XK_F10 = 0xffc7,
        XK_F11 = 0xffc8,
        XK_F12 = 0xffc9,
        XK_Shift_L = 0xffe1,
        XK_Shift_R = 0xffe2,
        XK_Control_L = 0xffe3,
        XK_Control_R = 0xffe4,
        XK_Alt_L = 0xffe9,
        XK_Alt_R = 0xffea,
        XK_Win_L = 0xffeb,
        XK_Win_R = 0xffec,
        XK_Delete = 0xffff,
    }
}
