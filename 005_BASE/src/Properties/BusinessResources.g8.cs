namespace Daldevel.RemoteDesktopManager.Properties
{
    // Business texts of the client windows and managers (group g8).
    public static partial class BusinessResources
    {
        public static string ApplicationEdition_Free => "Free";
    }
}
