namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    public partial class RepositoryEntity
    {
        /// <summary>Whether the vault's entries may be kept in the offline cache (vaults allow it unless set otherwise).</summary>
        public bool IsAllowedOffline { get; set; } = true;
    }
}
