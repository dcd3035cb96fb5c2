using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A command line run on this computer for the session.</summary>
    public class CommandLineSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public CommandLineSessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_CommandLine, SessionToolConnectionType.CommandLine, SvgNames.SessionToolCommandLine)
        {
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>Opens a new session from a template with the session's host.</summary>
    public class TemplateSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public TemplateSessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_Template, SessionToolConnectionType.Template, SvgNames.SessionToolTemplate)
        {
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>Windows PsExec command on the session's host.</summary>
    public class PSExecSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public PSExecSessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_PSExec, SessionToolConnectionType.PSExec, SvgNames.SessionToolPSExec)
        {
            // The tool runs on Windows or macOS only: entries keep it, new ones cannot choose it.
            this.IsDeprecated = true;
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>PowerShell script run on the session's host.</summary>
    public class PowerShellSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public PowerShellSessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_PowerShell, SessionToolConnectionType.PowerShell, SvgNames.SessionToolPowerShell)
        {
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>PowerShell script run on this computer.</summary>
    public class PowerShellLocalSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public PowerShellLocalSessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_PowerShellLocal, SessionToolConnectionType.PowerShellLocal, SvgNames.SessionToolPowerShellLocal)
        {
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>Windows VBScript.</summary>
    public class VBScriptSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public VBScriptSessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_VBScript, SessionToolConnectionType.VBScript, SvgNames.SessionToolVBScript)
        {
            // The tool runs on Windows or macOS only: entries keep it, new ones cannot choose it.
            this.IsDeprecated = true;
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>Keystrokes typed in the session.</summary>
    public class MacroSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public MacroSessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_Macro, SessionToolConnectionType.Macro, SvgNames.SessionToolMacro)
        {
            this.IsQuickScriptSupported = true;
        }

        public override BaseSessionToolRunner CreateRunner() => new MacroSessionToolRunner();

        public override QuickScriptMessage GetQuickScriptMessage(Connection connection)
        {
            string macro = connection?.Events.AfterConnectionTypingMacro;
            return string.IsNullOrEmpty(macro) ? null : new QuickScriptMessage(connection.Name, macro);
        }
    }

    /// <summary>Jitbit Macro Recorder macro (Windows).</summary>
    public class JitbitMarcoRecorderSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public JitbitMarcoRecorderSessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_JitbitMacroRecorder, SessionToolConnectionType.JitbitMacroRecorder, SvgNames.SessionToolJitbitMacroRecorder)
        {
            // The tool runs on Windows or macOS only: entries keep it, new ones cannot choose it.
            this.IsDeprecated = true;
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>AutoIt script (Windows).</summary>
    public class AutoITSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public AutoITSessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_AutoIT, SessionToolConnectionType.AutoIT, SvgNames.SessionToolAutoIT)
        {
            // The tool runs on Windows or macOS only: entries keep it, new ones cannot choose it.
            this.IsDeprecated = true;
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>AutoHotkey script (Windows).</summary>
    public class AutoHotKeySessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public AutoHotKeySessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_AutoHotKey, SessionToolConnectionType.AutoHotKey, SvgNames.SessionToolAutoHotKey)
        {
            // The tool runs on Windows or macOS only: entries keep it, new ones cannot choose it.
            this.IsDeprecated = true;
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>WASP script (Windows).</summary>
    public class WaspSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public WaspSessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_Wasp, SessionToolConnectionType.Wasp, SvgNames.SessionToolWasp)
        {
            // The tool runs on Windows or macOS only: entries keep it, new ones cannot choose it.
            this.IsDeprecated = true;
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>WMI query (Windows).</summary>
    public class WMISessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public WMISessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_WMI, SessionToolConnectionType.WMI, SvgNames.SessionToolWMI)
        {
            // The tool runs on Windows or macOS only: entries keep it, new ones cannot choose it.
            this.IsDeprecated = true;
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>SQL query on the session's database.</summary>
    public class DatabaseQuerySessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public DatabaseQuerySessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_DatabaseQuery, SessionToolConnectionType.DatabaseQuery, SvgNames.SessionToolDatabaseQuery)
        {
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>AppleScript (macOS).</summary>
    public class AppleScriptSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public AppleScriptSessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_AppleScript, SessionToolConnectionType.AppleScript, SvgNames.SessionToolAppleScript)
        {
            // The tool runs on Windows or macOS only: entries keep it, new ones cannot choose it.
            this.IsDeprecated = true;
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }

    /// <summary>Command run on the session's host through SSH.</summary>
    public class SSHCommandLineSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
    {
        public SSHCommandLineSessionToolConnectionTypeDescriptor()
            : base(BusinessResources.SessionToolType_SSHCommandLine, SessionToolConnectionType.SSHCommandLine, SvgNames.SessionToolSSHCommandLine)
        {
        }

        /// <summary>No runner of this kind on Linux: running it does nothing.</summary>
        public override BaseSessionToolRunner CreateRunner() => null;
    }
}
