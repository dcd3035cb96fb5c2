namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    // How long a temporary access lasts.
    public enum TemporaryAccessDurationLength
    {
        HalfHour,
        OneHour,
        ThreeHours,
        OneDay,
        ThreeDays,
        OneWeek
    }
}
