namespace Daldevel.RemoteDesktopManager.Services
{
    public partial interface ISecurityProviderService
    {
        /// <summary>
        /// Writes again what the application password protects (the options' data sources and two-factor keys) under
        /// the current master key, e.g. after a change of its iteration count; with confirmation, tells the user.
        /// </summary>
        void EncryptPassphraseFiles(bool confirmation);
    }
}
