using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A kind of session tool (macro, script, command line, ...) that a runner executes on a session.</summary>
    public abstract class SessionToolConnectionTypeDescriptor : EntryTypeDescriptor<SessionToolConnectionType>
    {
        protected SessionToolConnectionTypeDescriptor(string name, SessionToolConnectionType connectionType, string svgName)
            : base(name, connectionType, svgName)
        {
            this.DefaultVisibility = MacroScriptToolVisibility.OnMouseOver;
        }

        /// <summary>When the tool's button shows on the sessions it applies to.</summary>
        public MacroScriptToolVisibility DefaultVisibility { get; protected set; }

        public override ImagePaletteType ImagePaletteType => ImagePaletteType.SessionScriptTool;

        /// <summary>Whether the tool can run as a quick script, with a message sent to the session.</summary>
        public bool IsQuickScriptSupported { get; protected set; }

        public override string NameID => NameIDManager.GetNameID(this.ConnectionType, this.SubType);

        public override string TypeID => SessionToolTypeManager.GetTypeID(this.ConnectionType, this.SubType);

        /// <summary>The runner that executes the tool.</summary>
        public abstract BaseSessionToolRunner CreateRunner();

        /// <summary>The message of a quick script; null when the tool is not a quick script.</summary>
        public virtual QuickScriptMessage GetQuickScriptMessage(Connection connection)
        {
            return null;
        }
    }
}
