/*
 * Runs each registration window modally and saves the options when the user confirms. It returns
 * the registration state RegistrationManager reports afterwards. Each window is destroyed in a
 * finally block.
 */
using Client.Windows;
using Daldevel.RemoteDesktopManager.Kernel;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The registration windows of the client, shown for RegistrationManager: they show the licence state and take a serial.</summary>
    public class RegistrationDialogs : IRegistrationDialogs
    {
        public bool ShowRegisterEnterprise(bool closeOnCancel)
        {
            var window = new RegistrationOptionWindow();
            try
            {
                // Any response other than Ok counts as a cancel, closing the window included.
                bool accepted = window.Run() == (int)ResponseType.Ok;
                if (accepted && window.HasChanged)
                {
                    // Saves only when the window reports a change, so Ok without edits writes
                    // nothing.
                    OptionManager.SaveOptions(true);
                }

                // A cancel quits the program only when the caller asks for it and the edition is
                // not enterprise.
                if (!accepted && closeOnCancel && !RegistrationManager.IsEnterpriseEdition)
                {
                    ActionManager.QuitApplication();
                }

                // Confirming is not enough: true only if the enterprise registration check passes
                // afterwards.
                return accepted && RegistrationManager.IsRegisteredEnterprise;
            }
            finally
            {
                window.Destroy();
            }
        }

        public bool ShowRegisterFree()
        {
            var window = new RegistrationFreeOptionWindow();
            try
            {
                if (window.Run() == (int)ResponseType.Ok)
                {
                    OptionManager.SaveOptions(true);
                }

                // Read even after a cancel, so a copy that is already registered reports true.
                return RegistrationManager.IsRegisteredFree;
            }
            finally
            {
                window.Destroy();
            }
        }
    }
}
