using System.Timers;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Navigation
{
    // The opened sessions navigation view built from its layout: the source combo (this computer's sessions) and
    // the refresh timer.
    public partial class NavigationOpenedSessionsView
    {
        private NavigationOpenedSessionsView(Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Created stopped; nothing here starts it.
            this.tmRefresh = new Timer { AutoReset = true, Enabled = false };
            // In milliseconds, at least 1000; without options it is 5000. For example, a setting
            // of 200 gives 1000.
            this.tmRefresh.Interval = System.Math.Max(1000, OptionManager.Options?.OpenedConnectionAutoRefreshInterval ?? 5000);
            this.tmRefresh.Elapsed += this.tmRefresh_Tick;

            // Only the Local source is preselected.
            EnumHelper.PopulateLocalized<OpenedConnectionSource>(this.cbConnectionSource, source => source == OpenedConnectionSource.Local);
            // Disposed with the view so that it cannot raise Elapsed after the widgets are gone.
            this.Destroyed += (sender, args) => this.tmRefresh.Dispose();
        }
    }
}
