/*
 * Edits the cloud URL option: the constructor copies OptionManager.Options.RDMOUrl into a text
 * entry, and Save writes the entry's text back.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Preferences.GeneralPreferences
{
    public class CloudGeneralPreferencesView : BasePreferencesView, ISettingPage
    {
#pragma warning disable CS0649
        [Builder.Object] private readonly Entry txtRDMO;
#pragma warning restore CS0649

        public CloudGeneralPreferencesView() : this(BuilderHelper.CreateBuilder("Views.Preferences.GeneralPreferences.CloudGeneralPreferencesView"))
        {
        }

        private CloudGeneralPreferencesView(Builder builder) : base(
            builder.GetObject("CloudGeneralPreferencesView").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);
            Name = "cloudGeneral";
            Title = UIResources.butCloud;

            txtRDMO.Text = OptionManager.Options.RDMOUrl;
        }

        public bool Save()
        {
            // The text is stored as typed, with no trimming or format check, and an empty entry
            // stores an empty string; Save therefore always returns true.
            OptionManager.Options.RDMOUrl = txtRDMO.Text;
            return true;
        }
    }
}
