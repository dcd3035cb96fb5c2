namespace Daldevel.RemoteDesktopManager
{
    /// <summary>What a temporary access request asks to do with the entry.</summary>
    public enum AccessRequestAction
    {
        Open = 0,
        ViewPassword = 1,
        Edit = 2
    }

    /// <summary>Where a temporary access request stands.</summary>
    public enum AccessRequestStatus
    {
        Pending = 0,
        WaitingForApproval = Pending,
        Accepted = 1,
        Denied = 2,
        Cancelled = 3,
        Expired = 4
    }
}
