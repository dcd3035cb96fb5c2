/*
 * Edits start-up preferences: the initial window state, the automatic update mode and whether
 * updates are checked at start-up. The constructor fills two list stores from localized enum
 * values and selects the rows that match the current options. Save reads the chosen enum back from
 * column 1 of each store.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Views.Preferences.GeneralPreferences
{
    public class ApplicationStartGeneralPreferencesView : BasePreferencesView, ISettingPage
    {
#pragma warning disable CS0649
        [Builder.Object] private readonly CheckButton chkCheckUpdates;
        [Builder.Object] private readonly ComboBox cbWindowState;
        [Builder.Object] private readonly ComboBox cbUpdates;
        [Builder.Object] private readonly ListStore windowStateStore;
        [Builder.Object] private readonly ListStore updateStore;
#pragma warning restore CS0649

        public ApplicationStartGeneralPreferencesView() : this(BuilderHelper.CreateBuilder("Views.Preferences.GeneralPreferences.ApplicationStartGeneralPreferencesView"))
        {
        }

        private ApplicationStartGeneralPreferencesView(Builder builder) : base(
            builder.GetObject("ApplicationStartGeneralPreferencesView").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);
            Name = "applicationStartGeneralGeneral";
            Title = UIResources.butApplicationStart;

            // Each row stores the localized label in column 0 and the enum value in column 1, the
            // layout Save relies on; the row equal to the stored option becomes active.
            EnumHelper.EachLocalizedValue((StartupFormState windowState, string value) =>
            {
                var iter = windowStateStore.AppendValues(value, windowState);
                if (windowState == OptionManager.Options.StartupFormState)
                {
                    cbWindowState.SetActiveIter(iter);
                }
            }, new[] { StartupFormState.Fullscreen });

            // Same pattern as the window-state list, filling updateStore and selecting the row
            // that equals CheckForUpdateType.
            EnumHelper.EachLocalizedValue((AutoUpdateType updateType, string value) =>
            {
                var iter = updateStore.AppendValues(value, updateType);
                if (updateType == OptionManager.Options.CheckForUpdateType)
                {
                    cbUpdates.SetActiveIter(iter);
                }
            }, new[] { AutoUpdateType.AlwaysClick, AutoUpdateType.AlwaysLatest });

            chkCheckUpdates.Active = OptionManager.Options.CheckForUpdateAtStartup;
        }

        public bool Save()
        {
            // If no row is active, for example because no enum value matched the stored option,
            // the existing option is left unchanged.
            if (cbWindowState.GetActiveIter(out var state))
            {
                OptionManager.Options.StartupFormState = (StartupFormState)windowStateStore.GetValue(state, 1);
            }

            if (cbUpdates.GetActiveIter(out var updates))
            {
                OptionManager.Options.CheckForUpdateType = (AutoUpdateType)updateStore.GetValue(updates, 1);
            }

            OptionManager.Options.CheckForUpdateAtStartup = chkCheckUpdates.Active;

            // Always true, because nothing on this page is validated.
            return true;
        }
    }
}
