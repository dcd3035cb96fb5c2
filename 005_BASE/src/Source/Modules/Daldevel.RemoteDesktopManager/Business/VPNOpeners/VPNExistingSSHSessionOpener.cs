/*
 * Existing-session opener that reports ExistingSSHSession; all its behaviour is inherited.
 */
namespace Daldevel.RemoteDesktopManager.Business.VPNOpeners
{
    public class VPNExistingSSHSessionOpener : VPNExistingSessionOpener
    {
        public override VPNApplication Application => VPNApplication.ExistingSSHSession;
    }
}
