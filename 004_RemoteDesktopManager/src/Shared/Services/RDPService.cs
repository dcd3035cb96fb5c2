using Core;
// using Daldevel.Core; -- no such namespace in this edition (declaring one would hide the Core namespace from Daldevel.* code)
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a RDP service.
    /// </summary>
    public class RDPService : IRDPService
    {
        /// <summary>
        /// Builds the credential target.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <returns>The string.</returns>
        public string BuildCredentialTarget(string host)
        {
            // The host is forwarded as given, so any formatting of the target happens in the
            // manager.
            return RDPManager.BuildCredentialTarget(host);
        }
        /// <summary>
        /// Gets the type authentication level.
        /// </summary>
        /// <param name="authenticationLevel">The authentication level.</param>
        /// <returns>The type authentication level.</returns>
        public AuthentificationLevel GetAuthenticationLevel(uint authenticationLevel)
        {
            // The manager member is spelled GetAuthentificationLevel. Renaming this method does
            // not touch it.
            return RDPManager.GetAuthentificationLevel(authenticationLevel);
        }
        /// <summary>
        /// Gets the authentication level int value.
        /// </summary>
        /// <param name="authentificationLevel">The authentificationLevel.</param>
        /// <returns>The authentication level type value.</returns>
        public uint GetAuthentificationLevelIntValue(AuthentificationLevel authentificationLevel)
        {
            // This converts an enum value back to the uint form that GetAuthenticationLevel
            // accepts.
            return RDPManager.GetAuthentificationLevelIntValue(authentificationLevel);
        }
        /// <summary>
        /// Gets the color int value.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>The color int value.</returns>
        public int GetColorIntValue(ScreenColor color)
        {
            // The int that matches a ScreenColor value comes from the manager; this class holds no
            // table.
            return RDPManager.GetColorIntValue(color);
        }
        /// <summary>
        /// Gets the keyboard hook int value.
        /// </summary>
        /// <param name="hook">The hook.</param>
        /// <returns>The keyboard hook int value.</returns>
        public int GetKeyboardHookIntValue(KeyboardHook hook)
        {
            return RDPManager.GetKeyboardHookIntValue(hook);
        }
        /// <summary>
        /// Gets the keyboard layout data table.
        /// </summary>
        /// <returns>The keyboard layout data table.</returns>
        public DataTable GetKeyboardLayoutDataTable()
        {
            // Each call asks the manager for the table; this service keeps no copy.
            return RDPManager.GetKeyboardLayoutDataTable();
        }
        /// <summary>
        /// Gets the keyboard layout id.
        /// </summary>
        /// <param name="layoutID">The layout id.</param>
        /// <returns>The keyboard layout id.</returns>
        public int GetKeyboardLayoutId(string layoutID)
        {
            // The string id is converted by the manager, so how it handles a malformed id is
            // decided there.
            return RDPManager.GetKeyboardLayoutId(layoutID);
        }
        /// <summary>
        /// Gets the keyboard layout name.
        /// </summary>
        /// <param name="layoutID">The layout id.</param>
        /// <returns>The keyboard layout name.</returns>
        public string GetKeyboardLayoutName(string layoutID)
        {
            return RDPManager.GetKeyboardLayoutName(layoutID);
        }
        /// <summary>
        /// Gets the RDP plugin DLLS.
        /// </summary>
        /// <returns>The RDP plugin DLLS.</returns>
        public string GetRdpPluginDlls()
        {
            return RDPManager.GetRdpPluginDlls();
        }
        /// <summary>
        /// Gets the type sound hook.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The type sound hook.</returns>
        public SoundHook GetSoundHook(int value)
        {
            // This converts an int to a SoundHook value; GetSoundHookIntValue converts the other
            // way.
            return RDPManager.GetSoundHook(value);
        }
        /// <summary>
        /// Gets the sound hook int value.
        /// </summary>
        /// <param name="hook">The hook.</param>
        /// <returns>The sound hook int value.</returns>
        public int GetSoundHookIntValue(SoundHook hook)
        {
            return RDPManager.GetSoundHookIntValue(hook);
        }
        /// <summary>
        /// Converts to the client protocol spec.
        /// </summary>
        /// <param name="clientSpec">The client spec.</param>
        /// <returns>The client protocol spec.</returns>
        public ClientSpec ToClientProtocolSpec(RDPClientSpec clientSpec)
        {
            // The conversion from RDPClientSpec to ClientSpec is done entirely in the manager.
            return RDPManager.ToClientProtocolSpec(clientSpec);
        }
        /// <summary>
        /// Gets a value indicating whether this instance is remote desktop60.
        /// </summary>
        /// <value><c>true</c> if this instance is remote desktop60; otherwise, <c>false</c>.</value>
        public bool IsRemoteDesktop60
        {
            get
            {
                // This is fixed at false here and does not consult RDPManager.
                return false;
            }
        }
        /// <summary>
        /// Gets the name of the remote desktop file.
        /// </summary>
        /// <value>The name of the remote desktop file.</value>
        public string RemoteDesktopFileName
        {
            get
            {
                // This is fixed here and does not consult RDPManager.
                return "";
            }
        }
        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string ServiceName
        {
            get
            {
                // This is a constant, so renaming the class leaves it unchanged.
                return "RDPService";
            }
        }
    }
}
