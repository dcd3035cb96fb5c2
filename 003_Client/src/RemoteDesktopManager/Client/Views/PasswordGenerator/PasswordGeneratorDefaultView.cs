/*
 * Edits a simple complexity policy made of a minimum length and minimum counts of lowercase,
 * uppercase, digit and symbol characters, held in five spin buttons of a builder-defined grid.
 * Saving writes each value to both the configuration and its PasswordComplexity, and turns a
 * character class on or off according to whether its minimum is above zero. Loading reads back
 * only the configuration's own fields.
 */
using System;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

using Gtk;

using Client.Helpers;


namespace Client.Views.PasswordGenerator
{
	public class PasswordGeneratorDefaultView : PasswordGeneratorModeView
	{
		#region Properties

		/// <summary>
		/// Autoconnect fills these by name, and spinMinimumLength also serves as the password
		/// length.
		/// </summary>
		[Builder.Object] private readonly SpinButton spinMinimumLength;
		[Builder.Object] private readonly SpinButton spinMinimumLowercase;
		[Builder.Object] private readonly SpinButton spinMinimumUppercase;
		[Builder.Object] private readonly SpinButton spinMinimumNumeric;
		[Builder.Object] private readonly SpinButton spinMinimumSymbol;

		#endregion Properties

		#region Constructors

		public PasswordGeneratorDefaultView(PasswordConfiguration passwordConfiguration) : this(passwordConfiguration, BuilderHelper.CreateBuilder("Views.PasswordGenerator.PasswordGeneratorDefaultView"))
		{
			// Nothing to do.
		}

		private PasswordGeneratorDefaultView(PasswordConfiguration passwordConfiguration, Builder builder) : base(
			builder.GetObject(nameof(PasswordGeneratorDefaultView)).Handle)
		{
			builder.Autoconnect(this);
			this.Translate();
		}

		#endregion Constructors

		#region Methods

		public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
		{
			// A missing Complexity is created so the chained assignments below have an object to
			// write into; an existing one is updated in place.
			if (newConfiguration.Complexity == null)
			{
				newConfiguration.Complexity = new PasswordComplexity();
			}

			// Each chained assignment stores one spin value in two places: a length spin at 12
			// sets both Complexity.MinimumLengthCount and Length to 12.
			newConfiguration.Length = newConfiguration.Complexity.MinimumLengthCount = spinMinimumLength.ValueAsInt;
			newConfiguration.LowerCaseMin = newConfiguration.Complexity.MinimumLowerCaseCount = spinMinimumLowercase.ValueAsInt;
			newConfiguration.UpperCaseMin = newConfiguration.Complexity.MinimumUpperCaseCount = spinMinimumUppercase.ValueAsInt;
			newConfiguration.DigitsMin = newConfiguration.Complexity.MinimumNumericCount = spinMinimumNumeric.ValueAsInt;
			newConfiguration.SpecialCharMin = newConfiguration.Complexity.MinimumSymbolCount = spinMinimumSymbol.ValueAsInt;

			// A class is included exactly when its minimum is positive, so lowercase at 0 turns
			// IncludeLowerCase off and 1 or more turns it on. Classes such as minus or brackets
			// are not touched.
			newConfiguration.IncludeLowerCase = spinMinimumLowercase.ValueAsInt > 0;
			newConfiguration.IncludeUpperCase = spinMinimumUppercase.ValueAsInt > 0;
			newConfiguration.IncludeDigits = spinMinimumNumeric.ValueAsInt > 0;
			newConfiguration.IncludeSpecialChar = spinMinimumSymbol.ValueAsInt > 0;

			newConfiguration.Mode = PasswordGeneratorMode.Default;
		}

		/// <summary>
		/// Reads the counts from the configuration fields rather than from Complexity, because this
		/// view's save method sets both to the same values.
		/// </summary>
		public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
		{
			spinMinimumLowercase.Value = passwordConfiguration.LowerCaseMin;
			spinMinimumUppercase.Value = passwordConfiguration.UpperCaseMin;
			spinMinimumNumeric.Value = passwordConfiguration.DigitsMin;
			spinMinimumSymbol.Value = passwordConfiguration.SpecialCharMin;
			spinMinimumLength.Value = passwordConfiguration.Length;
		}

		#endregion Methods
	}
}
