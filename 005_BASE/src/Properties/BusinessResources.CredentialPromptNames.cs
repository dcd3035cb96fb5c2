// Names of credential kinds shown by the client's prompts.
namespace Daldevel.RemoteDesktopManager.Properties
{
    public static partial class BusinessResources
    {
        /// <summary>
        /// All BusinessResources files are one partial class, so each member name must be unique
        /// across all of them.
        /// </summary>
        public static string CredentialResolverConnectionType_Keeper => "Keeper";
        public static string CredentialResolverConnectionType_StickyPassword => "Sticky Password";
    }
}
