namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>A Hub data source that reacts to an error answer of the Hub API (sign out on 401, message otherwise).</summary>
    public interface IHubApiExceptionHandler
    {
        void HandleApiException(Daldevel.Hub.Clients.ApiException e);
    }
}
