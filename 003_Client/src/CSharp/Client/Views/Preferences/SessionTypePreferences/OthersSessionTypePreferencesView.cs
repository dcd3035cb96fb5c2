/*
 * Preference page for the default VNC display selection mode. The constructor loads its widgets
 * from a builder layout, fills a list with localized mode names and their enum values, and
 * preselects the stored option. Save writes the chosen mode back to the shared options.
 */
using System;

using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Preferences.SessionTypePreferences
{
    public class OthersSessionTypePreferencesView : BasePreferencesView, ISettingPage
    {
        [Builder.Object]
        private readonly global::Gtk.ComboBox cbScreenDisplay;
        [Builder.Object]
        private readonly global::Gtk.ListStore screenDisplayStore;

        public OthersSessionTypePreferencesView()
            : this(BuilderHelper.CreateBuilder("Views.Preferences.SessionTypePreferences.OthersSessionTypePreferencesView"))
        {
        }

        private OthersSessionTypePreferencesView(Builder builder)
            : base(builder.GetObject("OthersSessionTypePreferencesView").Handle)
        {
            // Fills the [Builder.Object] fields from the layout, so it has to run before
            // cbScreenDisplay and screenDisplayStore are used below.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            Name = "others";
            Title = UIResources.butOthers;

            EnumHelper.EachLocalizedValue<VNCSelectDisplayMode>((screenDisplayMode, value) =>
            {
                // Column 0 holds the shown text and column 1 the enum value, which Save reads back
                // at index 1.
                var iter = screenDisplayStore.AppendValues(value, screenDisplayMode);
                if (screenDisplayMode == OptionManager.Options.DefaultVNCSelectDisplayMode)
                    cbScreenDisplay.SetActiveIter(iter);
            }, VNCSelectDisplayMode.None, VNCSelectDisplayMode.All);
        }

        public bool Save()
        {
            // With no active row the stored option is left unchanged, and the page reports success
            // either way.
            if (cbScreenDisplay.GetActiveIter(out var iter))
                OptionManager.Options.DefaultVNCSelectDisplayMode = (VNCSelectDisplayMode) screenDisplayStore.GetValue(iter, 1);

            return true;
        }
    }
}
