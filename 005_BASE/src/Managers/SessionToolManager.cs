using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>Macro, script and tool entries: which kind an entry is, and the credentials a tool runs with.</summary>
    public static class SessionToolManager
    {
        /// <summary>An entry of the macro/script/tool kind.</summary>
        public static bool IsMacroScriptTool(Connection connection)
        {
            return connection != null
                && (connection.ConnectionType == ConnectionType.SessionTool || connection.ConnectionType == ConnectionType.SessionScriptTool);
        }

        /// <summary>A typing macro (keystrokes sent to an opened session).</summary>
        public static bool IsMacro(Connection connection)
        {
            if (!IsMacroScriptTool(connection))
            {
                return false;
            }

            SessionToolConnectionType type = connection.Tools.ConnectionType;
            return type == SessionToolConnectionType.Macro || type == SessionToolConnectionType.JitbitMacroRecorder;
        }

        /// <summary>A macro or a script: a tool that only runs against an opened session, not on its own.</summary>
        public static bool IsMacroOrScriptOnly(Connection connection)
        {
            if (IsMacro(connection))
            {
                return true;
            }

            if (!IsMacroScriptTool(connection))
            {
                return false;
            }

            switch (connection.Tools.ConnectionType)
            {
                case SessionToolConnectionType.TerminalScript:
                case SessionToolConnectionType.AutoIT:
                case SessionToolConnectionType.AutoHotKey:
                case SessionToolConnectionType.Wasp:
                case SessionToolConnectionType.VBScript:
                case SessionToolConnectionType.AppleScript:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Fills the prepared user name, domain and password of the tool settings from the tool's credential source
        /// (its own values, a credential entry or a private vault entry).
        /// </summary>
        public static void PrepareCredentials(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            ToolConnection tools = connection.Tools;
            switch (tools.CredentialSource)
            {
                case ToolCredentialSource.Custom:
                    break;
                case ToolCredentialSource.CredentialEntry:
                    if (!CredentialTypeManager.PrepareCredentials(connection, tools.CredentialConnectionID, CredentialRepositoryDestination.ToolsExceptExternalApp))
                    {
                        return;
                    }

                    break;
                case ToolCredentialSource.PrivateVault:
                    Connection privateCredential = PrivateConnectionService.FindConnection(tools.PersonalConnectionID);
                    CredentialResolver resolver = CredentialTypeManager.ResolveCredentials(privateCredential, connection, CredentialRepositoryDestination.ToolsExceptExternalApp, CredentialResolveMode.Always);
                    if (resolver == null)
                    {
                        return;
                    }

                    tools.UserName = resolver.UserName;
                    tools.Domain = resolver.Domain;
                    tools.Password = resolver.Password;
                    break;
                default:
                    return;
            }

            tools.PreparedUserName = tools.UserName;
            tools.PreparedDomain = tools.Domain;
            tools.PreparedPassword = tools.Password;
        }
    }
}
