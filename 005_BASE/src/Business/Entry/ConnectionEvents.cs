using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>What happens around a session: events before/after it, typing macro, wake-on-LAN, port knocking, log comments.</summary>
    public class ConnectionEvents
    {
        public ConnectionEventInfo BeforeConnectionEvent { get; set; } = new ConnectionEventInfo();

        public ConnectionEventInfo AfterConnectionEvent { get; set; } = new ConnectionEventInfo();

        public ConnectionEventInfo AfterDisconnectionEvent { get; set; } = new ConnectionEventInfo();

        public string BeforeConnectionPromptMessage { get; set; } = string.Empty;

        /// <summary>Pass code the user must type to confirm the prompt message (empty: no pass code).</summary>
        public string BeforeConnectionPassCode { get; set; } = string.Empty;

        public bool BeforeConnectionPromptMessageLate { get; set; }

        public BeforeConnectionPowerOnMode BeforeConnectionPowerOnMode { get; set; }

        public int BeforeConnectionWOLRetryCount { get; set; } = 5;

        /// <summary>Milliseconds to wait for the port of a host woken up.</summary>
        public int BeforeConnectionWOLPortScanTimeout { get; set; } = 5000;

        public PortKnock[] BeforeConnectionPortKnocks { get; set; } = new PortKnock[0];

        public int BeforeConnectionPortKnockInterval { get; set; } = 1;

        public InternetProtocol BeforeConnectionPortKnockProtocol { get; set; }

        public int BeforeConnectionPortKnockVerboseLevel { get; set; }

        public PortKnock[] AfterDisconnectionPortKnocks { get; set; } = new PortKnock[0];

        public int AfterDisconnectionPortKnockInterval { get; set; } = 1;

        public InternetProtocol AfterDisconnectionPortKnockProtocol { get; set; }

        public int AfterDisconnectionPortKnockVerboseLevel { get; set; }

        public AfterConnectionMacroMode AfterConnectionMode { get; set; }

        public bool AfterConnectionTypingMacroEnabled { get; set; }

        public string AfterConnectionTypingMacro { get; set; } = string.Empty;

        /// <summary>The macro entry run after connecting (mode <see cref="AfterConnectionMacroMode.Macro"/>).</summary>
        public string AfterConnectionTypingMacroID { get; set; } = string.Empty;

        public string AfterConnectionTypingMacroPassword { get; set; } = string.Empty;

        /// <summary>Seconds before the macro starts.</summary>
        public int AfterConnectionTypingMacroInitialDelay { get; set; } = 1;

        /// <summary>Milliseconds between two typed keys.</summary>
        public int AfterConnectionTypingMacroDelayValue { get; set; } = 10;

        /// <summary>Milliseconds after a macro command.</summary>
        public int AfterConnectionTypingMacroCommandDelayValue { get; set; } = 100;

        public bool WarnIfAlreadyOpened { get; set; }

        public bool OpenCommentPrompt { get; set; }

        public bool OpenCommentIsRequired { get; set; }

        public bool OpenCommentPromptOnBrowserExtensionLink { get; set; }

        public bool CloseCommentPrompt { get; set; }

        public bool CloseCommentIsRequired { get; set; }

        public bool CredentialViewedPrompt { get; set; }

        public bool CredentialViewedCommentIsRequired { get; set; }

        public bool TicketNumberIsRequiredOnOpen { get; set; }

        public bool TicketNumberIsRequiredOnClose { get; set; }

        public bool TicketNumberIsRequiredOnCredentialViewed { get; set; }

        /// <summary>The event run before connecting, in the early phase or (<paramref name="late"/>) after the VPN is up.</summary>
        public ConnectionEventInfo GetBeforeConnectEvent(bool late)
        {
            ConnectionEventInfo info = BeforeConnectionEvent ?? new ConnectionEventInfo();
            return info.Late == late ? info : new ConnectionEventInfo { Late = late };
        }

        public ConnectionEventInfo GetAfterConnectEvent()
        {
            return AfterConnectionEvent ?? new ConnectionEventInfo();
        }

        public ConnectionEventInfo GetAfterDisconnectEvent()
        {
            return AfterDisconnectionEvent ?? new ConnectionEventInfo();
        }
    }

    /// <summary>An action run at a point of a session: a command line, a script, a prompt, a macro entry or a copy to the clipboard.</summary>
    public class ConnectionEventInfo
    {
        public ConnectionEventType EventType { get; set; }

        public string CommandLine { get; set; } = string.Empty;

        public string ScriptFileName { get; set; } = string.Empty;

        public string PromptMessage { get; set; } = string.Empty;

        public string MacroScriptConnectionID { get; set; } = string.Empty;

        public string CopyToClipboard { get; set; } = string.Empty;

        public bool UseDefaultWorkingDirectory { get; set; } = true;

        public bool WaitForExit { get; set; }

        /// <summary>Seconds to wait for the command (0: no limit).</summary>
        public int Timeout { get; set; }

        public bool Pause { get; set; }

        /// <summary>For a before-connection event: run once the VPN is opened.</summary>
        public bool Late { get; set; }
    }
}
