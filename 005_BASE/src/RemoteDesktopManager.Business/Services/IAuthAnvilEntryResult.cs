namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>
    /// Interface for AuthAnvil entry result
    /// </summary>
    public interface IAuthAnvilEntryResult
    {
        /// <summary>
        /// Gets the credential dynamic parameter browse result of the entry.
        /// </summary>
        CredentialDynamicParameterBrowseResult CredentialDynamicParameter { get; }

        /// <summary>
        /// Gets a value indicating whether the entry is connected.
        /// </summary>
        bool IsConnected { get; }
    }
}
