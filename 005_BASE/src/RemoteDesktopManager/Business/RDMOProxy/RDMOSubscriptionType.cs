namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Subscription level of the online account as the program shows it.</summary>
    public enum RDMOSubscriptionType
    {
        Unknown = 0,
        None = 1,
        Basic = 2,
        Pro = 3,
        Enterprise = 4,
    }
}
