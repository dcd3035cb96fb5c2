/*
 * Edits readable password settings as three counts (syllables, numeric characters and symbols)
 * held in spin buttons from a builder-defined grid. Save copies the three values to Syllables,
 * Numerics and Symbols and marks the mode as Readable, and Load copies them back.
 */
using System;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

using Gtk;

using Client.Helpers;


namespace Client.Views.PasswordGenerator
{
    public class PasswordGeneratorReadableView : PasswordGeneratorModeView
    {
	    #region Properties

	    [Builder.Object] private readonly SpinButton spinSyllables;
	    [Builder.Object] private readonly SpinButton spinNumeric;
	    [Builder.Object] private readonly SpinButton spinSymbols;

	    #endregion Properties

        #region Constructors

		public PasswordGeneratorReadableView(PasswordConfiguration passwordConfiguration) : this(passwordConfiguration, BuilderHelper.CreateBuilder("Views.PasswordGenerator.PasswordGeneratorReadableView"))
		{
			// Nothing to do.
		}

		private PasswordGeneratorReadableView(PasswordConfiguration passwordConfiguration, Builder builder) : base(
			builder.GetObject(nameof(PasswordGeneratorReadableView)).Handle)
		{
			builder.Autoconnect(this);
			this.Translate();
		}

		#endregion Constructors

		#region Methods

		public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
        {
        	// No other view in these files writes these three properties, so switching modes
        	// leaves them unchanged.
        	newConfiguration.Syllables = spinSyllables.ValueAsInt;
        	newConfiguration.Numerics = spinNumeric.ValueAsInt;
        	newConfiguration.Symbols = spinSymbols.ValueAsInt;
        	newConfiguration.Mode = PasswordGeneratorMode.Readable;
        }

		public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
        {
			spinSyllables.Value = passwordConfiguration.Syllables;
			spinNumeric.Value = passwordConfiguration.Numerics;
			spinSymbols.Value = passwordConfiguration.Symbols;
        }

        #endregion Methods
    }
}
