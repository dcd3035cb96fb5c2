/*
 * Enumerations used by RDP entry settings: the RDP client kind, the log-off method, RDP gateway
 * use and credentials, screen sizing, audio capture, network connection type, video playback, bulk
 * compression level, and the FreeRDP gateway transport and codec. Every member has an explicit
 * value, so adding or reordering members leaves the numbers of the others unchanged.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum RDPType
    {
        MicrosoftRDP = 0,
        Azure = 1,
        HyperV = 2,
        FreeRDP = 3,
        Rdesktop = 4,
        RemminaRDP = 5,
    }

    public enum RDPLogOffMethod
    {
        Standard = 0,
        AgentOnly = 1,
        AgentThenMacro = 2,
        ForceMacroOnly = 3,
    }

    public enum RDPGatewayProfileUsageMethod
    {
        AutomaticallyDetectGatewaySettings = 0,
        UseExplicitSettings = 1,
        SpecificSettings = 2,
    }

    public enum RDPGatewayUsageMethod
    {
        DoNotUseAnRDPGateway = 0,
        AlwaysUseAnRDPGateway = 1,
        TunnelWithNTLMAuthentication = 2,
        AlwaysUse = 3,
        InheritsFromConnectionSettings = 4,
    }

    public enum RDPGatewayCredentialsSource
    {
        AskForPassword = 0,
        SmartCard = 1,
        /// <summary>
        /// Members jump from 1 to 4, so no member has the value 2 or 3. An integer 2 or 3 cast to
        /// this type yields a value with no name, and Enum.IsDefined reports false for it.
        /// </summary>
        AllowMeToSelectLater = 4,
        GatewayAccessToken = 5,
    }

    public enum RDPScreenSizingMode
    {
        SmartSizing = 0,
        AutoFit = 1,
        MaintainAspectRatio = 2,
        DoNotChangeAspectRatio = 3,
        MaximalAspectRatio = 4,
    }

    public enum RDPAudioCaptureRedirectionMode
    {
        DoNotRecord = 0,
        EnableAudioCapture = 1,
    }

    public enum RDPNetworkConnectionType
    {
        NotSpecified = 0,
        Modem = 1,
        BroadbandLow = 2,
        SattelliteBroadbandHigh = 3,
        BroadbandHigh = 4,
        Wan = 5,
        Lan = 6,
    }

    public enum RDPVideoPlaybackMode
    {
        Default = 0,
        DecodeAndRenderOnServer = 1,
        DecodeAndRenderOnClient = 2,
    }

    /// <summary>Bulk compression level of the RDP data stream (RDP 4.0 to 6.1 schemes).</summary>
    public enum CompressionLevel
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
    }

    public enum FreeRDPGatewayTransport
    {
        Auto = 0,
        Http = 1,
        Rpc = 2,
    }

    public enum FreeRDPCodecLevel
    {
        Default = 0,
        Dynamic = 1,
        RemoteFX = 2,
        Graphics = 3,
        AVC420 = 4,
        AVC444 = 5,
    }
}
