using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ICyberArkAimService : IService
    {
        /// <summary>The account CyberArk's Central Credential Provider gives for the query; null when it gives none.</summary>
        CyberArkAimPasswordResult GetPassword(CyberArkAimParameter parameter);
    }
}
