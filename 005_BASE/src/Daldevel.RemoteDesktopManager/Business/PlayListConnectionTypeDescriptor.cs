/*
 * Registers the play-list entry type in the Misc category, with keywords for both spellings
 * "Playlist" and "Play List". It turns off connection overrides, credentials and the credential
 * repository, and overrides none of the host or credential accessors.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class PlayListConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public PlayListConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_PlayList, Daldevel.RemoteDesktopManager.ConnectionType.PlayList, Daldevel.RemoteDesktopManager.Managers.SvgNames.PlayList)
        {
            base.IsMisc = true;
            base.SupportConnectionOverrides = false;
            base.ConnectionCategory = Daldevel.RemoteDesktopManager.ConnectionCategory.Misc;
            base.SupportConnectionOverrides = false;
            base.SupportCredentialRepository = false;
            base.SupportCredentials = false;
        }

        public override string[] Keywords => new[] { "Playlist", "Play List" };
    }
}
