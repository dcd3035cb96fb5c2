namespace Daldevel.RemoteDesktopManager.Business.SecretServer
{
    /// <summary>How a Secret Server credential entry finds its secret: picked from a list, looked up by name, or asked each time.</summary>
    public enum SecretServerCredentialMethod
    {
        DropDown = 0,
        SecretName = 1,
        AdHoc = 2,
    }
}
