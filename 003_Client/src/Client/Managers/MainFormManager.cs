/*
 * Prompts for registration, but only in the Remote Desktop Manager application. The free edition
 * asks unless it is already registered as free. Other editions warn first if the trial has
 * expired, or ask when not registered as enterprise.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class MainFormManager
    {
        public static void CheckRegistration()
        {
            if (!ApplicationManager.IsRemoteDesktopManager)
                return;
            if (RegistrationManager.IsFreeEdition)
            {
                if (!RegistrationManager.IsRegisteredFree)
                    ActionManager.RegisterVersion();
            }
            else
            {
                var registered = true;

                // An expired trial always shows the warning before the registration prompt.
                if (RegistrationManager.IsTrialExpired)
                {
                    UIManager.ShowWarningMessage(MsgResources.TrialIsExpired);
                    registered = ActionManager.RegisterVersion();
                }
                else if (!RegistrationManager.IsRegisteredEnterprise)
                    registered = ActionManager.RegisterVersion();
            }            
        }
    }
}
