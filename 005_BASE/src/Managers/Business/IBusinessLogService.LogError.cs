namespace Daldevel.RemoteDesktopManager.Managers
{
    public partial interface IBusinessLogService
    {
        /// <summary>Logs an error that has no exception: a title and what happened.</summary>
        void LogError(string title, string message);
    }
}
