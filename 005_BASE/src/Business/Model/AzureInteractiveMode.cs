namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    // Which sign-in flow the Azure AD authentication uses.
    public enum AzureInteractiveMode
    {
        Default = 0,
        Interactive = 1,
        DeviceCode = 2,
    }
}
