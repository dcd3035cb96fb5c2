/*
 * Edits pronounceable password settings: the length, a case mode picked from a combo box, whether
 * digits and extra characters are added, and a more-pronounceable flag. The combo box's store
 * holds the localized value from EnumHelper.EachLocalizedValue in column 0 and the enum in column
 * 1. It is filled only in LoadPasswordConfigurationIntoView, so SelectedCaseMode falls back to
 * MixCase until a configuration has been loaded.
 */
using System;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

using Gtk;

using Client.Helpers;


namespace Client.Views.PasswordGenerator
{
    public class PasswordGeneratorPronounceableView : PasswordGeneratorModeView
    {
	    #region Properties

	    [Builder.Object] private readonly SpinButton spinPasswordLength;
	    [Builder.Object] private readonly ComboBox cbCaseMode;
	    [Builder.Object] private readonly CheckButton chkDigits;
	    [Builder.Object] private readonly CheckButton chkMorePronounceable;
	    [Builder.Object] private readonly Entry txtIncludeChars;
	    [Builder.Object] private readonly ListStore caseModeStore;

	    /// <summary>
	    /// Reads the enum from column 1 of the active row. When no row is active, for example
	    /// before any load or when no entry matched the loaded mode, it returns MixCase.
	    /// </summary>
	    private PronounceableCaseMode SelectedCaseMode
	    {
		    get
		    {
			    if (cbCaseMode.GetActiveIter(out var iter))
			    {
				    return (PronounceableCaseMode) caseModeStore.GetValue(iter, 1);
			    }

			    return PronounceableCaseMode.MixCase;
		    }
	    }

	    #endregion Properties

        #region Constructors

		public PasswordGeneratorPronounceableView(PasswordConfiguration passwordConfiguration) : this(passwordConfiguration, BuilderHelper.CreateBuilder("Views.PasswordGenerator.PasswordGeneratorPronounceableView"))
		{
			// Nothing to do.
		}

		private PasswordGeneratorPronounceableView(PasswordConfiguration passwordConfiguration, Builder builder) : base(
			builder.GetObject(nameof(PasswordGeneratorPronounceableView)).Handle)
		{
			builder.Autoconnect(this);
			this.Translate();
		}

		#endregion Constructors

		#region Methods

		public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
        {
        	newConfiguration.Length = spinPasswordLength.ValueAsInt;
            newConfiguration.PronounceableCaseMode = this.SelectedCaseMode;
			// IncludeDigits and CustomCharacters are the same properties the advanced view writes,
			// so saving here overwrites whatever that view stored.
			newConfiguration.IncludeDigits = chkDigits.Active;
		    newConfiguration.MorePronounceable = chkMorePronounceable.Active;
		    newConfiguration.CustomCharacters = txtIncludeChars.Text;
		    newConfiguration.Mode = PasswordGeneratorMode.Pronounceable;
        }

        public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
        {
	        // The store is cleared and rebuilt on every load so rows are not duplicated, and the
	        // row whose enum equals the configuration's case mode is made active as it is
	        // appended.
	        caseModeStore.Clear();
	        EnumHelper.EachLocalizedValue<PronounceableCaseMode>((mode, value) =>
	        {
		        var iter = caseModeStore.AppendValues(value, mode);

		        if (mode == passwordConfiguration.PronounceableCaseMode)
		        {
			        cbCaseMode.SetActiveIter(iter);
		        }
	        });

	        // Length is set after the combo box is rebuilt, and only length, digits, the
	        // more-pronounceable flag and the extra characters are loaded besides the case mode.
	        spinPasswordLength.Value = passwordConfiguration.Length;
			chkDigits.Active = passwordConfiguration.IncludeDigits;
			chkMorePronounceable.Active = passwordConfiguration.MorePronounceable;
			txtIncludeChars.Text = passwordConfiguration.CustomCharacters;
		}

		#endregion Methods
	}
}
