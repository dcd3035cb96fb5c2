namespace Daldevel.RemoteDesktopManager.Business.Licenses
{
    // What the dashboard warns about the licence.
    public enum LicenseWarningType
    {
        Error,
        Invalid,
        Expiring,
        Expired
    }
}
