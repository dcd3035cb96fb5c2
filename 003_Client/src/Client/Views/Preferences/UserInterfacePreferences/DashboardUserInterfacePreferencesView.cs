/*
 * Edits a single dashboard option, whether the dashboard auto-focuses, through one check box that
 * the constructor fills from OptionManager.Options and Save writes back.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Preferences.UserInterfacePreferences
{
    public class DashboardUserInterfacePreferencesView : BasePreferencesView, ISettingPage
    {
#pragma warning disable CS0649
        [Builder.Object] private readonly CheckButton chkAutoFocusDashboard;
#pragma warning restore CS0649

        public DashboardUserInterfacePreferencesView() : this(BuilderHelper.CreateBuilder("Views.Preferences.UserInterfacePreferences.DashboardUserInterfacePreferencesView"))
        {
        }

        private DashboardUserInterfacePreferencesView(Builder builder) : base(
            builder.GetObject("DashboardUserInterfacePreferencesView").Handle)
        {
            // Autoconnect must come before chkAutoFocusDashboard is used, because the field stays
            // null until the builder binds it.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);
            Name = "dashboard";
            Title = UIResources.butDashboard;

            chkAutoFocusDashboard.Active = OptionManager.Options.AutoFocusDashboard;
        }
        public bool Save()
        {
            // Copies the check box state into OptionManager.Options and always returns true, so it
            // never blocks the container's save loop.
            OptionManager.Options.AutoFocusDashboard = chkAutoFocusDashboard.Active;

            return true;
        }
    }
}
