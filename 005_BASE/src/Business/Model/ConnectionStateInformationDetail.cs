namespace Daldevel.RemoteDesktopManager.Business.Results
{
    // A state with its creation details, as returned for one entry.
    public class ConnectionStateInformationDetail : ConnectionStateInformation
    {
        public string CreationLoggedUserName { get; set; } = string.Empty;
    }
}
