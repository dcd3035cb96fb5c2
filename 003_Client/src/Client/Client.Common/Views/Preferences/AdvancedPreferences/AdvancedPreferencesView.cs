/*
 * Shows and saves the advanced preference page. The constructor loads the widgets from a builder
 * layout and fills them from OptionManager.Options. Save writes the checkbox states and the chosen
 * log record type back into that same shared options object. Nothing is written before Save runs,
 * so leaving the page without it keeps the options unchanged.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Preferences.AdvancedPreferences
{
	public class AdvancedPreferencesView : BasePreferencesView, ISettingPage
	{
		#region Builder Widgets
		[Builder.Object] private readonly ComboBox cbLogTypes;
		[Builder.Object] private readonly CheckButton chkAutoCloseTabOnDisconnect;
        [Builder.Object] private readonly CheckButton chkUseSecretServerLegacyInterface;
        [Builder.Object] private readonly CheckButton chkDisableLogoffConfirmationMessage;
        #endregion
		#region Constructor
		public AdvancedPreferencesView() : this(BuilderHelper.CreateBuilder("Views.Preferences.AdvancedPreferences.AdvancedPreferencesView")){}

		private AdvancedPreferencesView(Builder builder) : base(builder.GetObject("AdvancedPreferencesView").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			
			Name = "advancedPreferences";
			Title = UIResources.lblAdvanced;
			
			chkAutoCloseTabOnDisconnect.Active = OptionManager.Options.AutoCloseTabOnDisconnect;
			chkDisableLogoffConfirmationMessage.Active = OptionManager.Options.DisableLogoffConfirmationMessage;
			
			// The predicate picks the entry to activate: the one equal to the current
			// LocalLogRecord setting.
			EnumHelper.PopulateLocalized<LocalLogRecordType>(cbLogTypes, value => value == OptionManager.Options.LocalLogRecord);
		}
		#endregion
		#region Methods
		public bool Save()
		{
			OptionManager.Options.AutoCloseTabOnDisconnect = chkAutoCloseTabOnDisconnect.Active;
			OptionManager.Options.DisableLogoffConfirmationMessage = chkDisableLogoffConfirmationMessage.Active;

            TreeIter iter;
            // With no active entry the stored log record type is left as it was; column 1 of the
            // model holds the enum value next to the displayed text.
            if (cbLogTypes.GetActiveIter(out iter))
			{
				OptionManager.Options.LocalLogRecord = (LocalLogRecordType)cbLogTypes.Model.GetValue(iter, 1);
			}
			
			return true;
		}
		#endregion
	}
}
