/*
 * Binds three application-close check boxes to exit-related fields of OptionManager.Options. The
 * constructor loads the builder layout and fills each check box from the current options. Save
 * copies their states back into the same options.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Preferences.GeneralPreferences
{
    public class ApplicationCloseGeneralPreferencesView : BasePreferencesView, ISettingPage
    {
#pragma warning disable CS0649
        [Builder.Object] private readonly CheckButton chkConfirmation;
        [Builder.Object] private readonly CheckButton chkOpenedSession;
        [Builder.Object] private readonly CheckButton chkCheckedOutSessions;
#pragma warning restore CS0649

        public ApplicationCloseGeneralPreferencesView() : this(BuilderHelper.CreateBuilder("Views.Preferences.GeneralPreferences.ApplicationCloseGeneralPreferencesView"))
        {
        }

        private ApplicationCloseGeneralPreferencesView(Builder builder) : base(
            builder.GetObject("ApplicationCloseGeneralPreferencesView").Handle)
        {
            // Autoconnect fills the [Builder.Object] fields by name, so it must run before any of
            // them is read below.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);
            Name = "applicationCloseGeneral";
            Title = UIResources.gbApplicationClose;

            chkConfirmation.Active = OptionManager.Options.ConfirmExit;
            chkOpenedSession.Active = OptionManager.Options.CheckOpenedConnectionOnClose;
            chkCheckedOutSessions.Active = OptionManager.Options.CheckCheckedOutConnectionOnClose;
        }

        /// <summary>
        /// Writes the check box states straight into the shared options object and always reports
        /// success, so a paged container never stops on this page.
        /// </summary>
        public bool Save()
        {
            OptionManager.Options.ConfirmExit = chkConfirmation.Active;
            OptionManager.Options.CheckOpenedConnectionOnClose = chkOpenedSession.Active;
            OptionManager.Options.CheckCheckedOutConnectionOnClose = chkCheckedOutSessions.Active;
            return true;
        }
    }
}
