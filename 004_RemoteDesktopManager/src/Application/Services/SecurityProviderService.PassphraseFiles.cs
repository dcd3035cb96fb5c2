using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Services
{
    public partial class SecurityProviderService
    {
        /// <summary>
        /// Saves the options again. The message is shown only when confirmation is asked for.
        /// </summary>
        public void EncryptPassphraseFiles(bool confirmation)
        {
            // The options encrypt their protected values with the master key in force when they are written.
            OptionManager.SaveOptions(true);

            if (confirmation)
            {
                Kernel.UIService.ShowMessage(MsgResources.TheProtectedSettingsWereEncryptedAgain);
            }
        }
    }
}
