/*
 * Converts between RDP setting enums and the integer values used for them: authentication level,
 * color, keyboard and sound hooks, keyboard layouts, and client spec. It also builds a credential
 * target for a host and lists plugin DLLs.
 */
using Core;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDPService : IService
    {
        bool IsRemoteDesktop60 { get; }

        string BuildCredentialTarget(string host);
        /// <summary>
        /// Authentication level crosses as a uint, while color and hooks use int.
        /// </summary>
        AuthentificationLevel GetAuthenticationLevel(uint authenticationLevel);
        uint GetAuthentificationLevelIntValue(AuthentificationLevel authentificationLevel);
        int GetColorIntValue(ScreenColor color);
        int GetKeyboardHookIntValue(KeyboardHook hook);
        DataTable GetKeyboardLayoutDataTable();
        int GetKeyboardLayoutId(string layoutID);
        string GetKeyboardLayoutName(string layoutID);
        string GetRdpPluginDlls();
        SoundHook GetSoundHook(int value);
        int GetSoundHookIntValue(SoundHook hook);
        ClientSpec ToClientProtocolSpec(RDPClientSpec clientSpec);
    }
}
