/*
 * Binds a GTK grid loaded from a builder definition to the advanced password settings. Each
 * character class has a check button that turns it on and a spin button beside it that holds its
 * minimum count, and two entries hold extra characters to include and to exclude.
 * LoadPasswordConfigurationIntoView copies a configuration into the widgets, and
 * SaveToPasswordConfiguration copies them back and marks the mode as Advanced. The OnToggle
 * handlers are reached through Autoconnect and grey out a class's minimum spin button while that
 * class is unchecked. The constructor does not fill the widgets from a configuration; that happens
 * only in LoadPasswordConfigurationIntoView.
 */
using System;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

using Gdk;

using Gtk;

using Client.Helpers;


namespace Client.Views.PasswordGenerator
{
	public class PasswordGeneratorAdvancedSettingsView : PasswordGeneratorModeView
	{
		#region Properties

		/// <summary>
		/// Autoconnect fills these from objects of the same name in the builder definition.
		/// spinPasswordLength is the total length, each other spin button is a per-class minimum,
		/// and spinIncludeChars is the minimum for the characters typed in txtIncludeChars.
		/// </summary>
		[Builder.Object] private readonly SpinButton spinPasswordLength;
		[Builder.Object] private readonly SpinButton spinUpperCase;
		[Builder.Object] private readonly SpinButton spinLowerCase;
		[Builder.Object] private readonly SpinButton spinDigits;
		[Builder.Object] private readonly SpinButton spinMinus;
		[Builder.Object] private readonly SpinButton spinUnderline;
		[Builder.Object] private readonly SpinButton spinSpace;
		[Builder.Object] private readonly SpinButton spinSpecial;
		[Builder.Object] private readonly SpinButton spinBrackets;
		[Builder.Object] private readonly SpinButton spinAnsi;
		[Builder.Object] private readonly SpinButton spinIncludeChars;

		/// <summary>
		/// chkXml has no matching spin button, because it adds characters to exclude rather than
		/// setting a minimum.
		/// </summary>
		[Builder.Object] private readonly CheckButton chkUpperCase;
		[Builder.Object] private readonly CheckButton chkLowerCase;
		[Builder.Object] private readonly CheckButton chkDigits;
		[Builder.Object] private readonly CheckButton chkMinus;
		[Builder.Object] private readonly CheckButton chkUnderline;
		[Builder.Object] private readonly CheckButton chkSpace;
		[Builder.Object] private readonly CheckButton chkSpecial;
		[Builder.Object] private readonly CheckButton chkBrackets;
		[Builder.Object] private readonly CheckButton chkAnsi;
		[Builder.Object] private readonly CheckButton chkXml;
		
		[Builder.Object] private readonly Entry txtIncludeChars;
		[Builder.Object] private readonly Entry txtExcludeChars;
		
		#endregion Properties

		#region Constructors

		/// <summary>
		/// Loads the builder definition named after this view and passes it on, because the private
		/// constructor needs the builder both for the base handle and for Autoconnect.
		/// </summary>
		public PasswordGeneratorAdvancedSettingsView(PasswordConfiguration passwordConfiguration) : this(passwordConfiguration, BuilderHelper.CreateBuilder("Views.PasswordGenerator.PasswordGeneratorAdvancedSettingsView"))
		{
		}

		/// <summary>
		/// The grid object from the definition is wrapped through its native handle, and
		/// Autoconnect must run before any field is used because it is what assigns them.
		/// </summary>
		private PasswordGeneratorAdvancedSettingsView(PasswordConfiguration passwordConfiguration, Builder builder) : base(builder.GetObject(nameof(PasswordGeneratorAdvancedSettingsView))
			.Handle)
		{
			builder.Autoconnect(this);
			this.Translate();

			// These run after Translate, so each sample suffix is appended to whatever label text
			// Translate left in place.
			chkUpperCase.Label += " (A, B, C, ...)";
			chkLowerCase.Label += " (a, b, c, ...)";
			chkDigits.Label    += " (0, 1, 2, ...)";
			chkMinus.Label     += " (-)";
			chkUnderline.Label += " (_)";
			chkSpace.Label     += " ( )";
			chkSpecial.Label   += " (!, $, %, &, ...)";
			chkBrackets.Label  += " ([, ], {, }, (, ), <, >)";
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Writes the widget state into the given configuration in place and leaves settings owned
		/// by other modes, such as Pattern or Syllables, as they were.
		/// </summary>
		public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
		{
			newConfiguration.Length = spinPasswordLength.ValueAsInt;
			newConfiguration.IncludeUpperCase = chkUpperCase.Active;
			newConfiguration.IncludeLowerCase = chkLowerCase.Active;
			newConfiguration.IncludeDigits = chkDigits.Active;
			newConfiguration.IncludeSpecialChar = chkSpecial.Active;
			newConfiguration.IncludeHighAnsi = chkAnsi.Active;
			newConfiguration.IncludeMinus = chkMinus.Active;
			newConfiguration.IncludeUnderline = chkUnderline.Active;
			newConfiguration.IncludeSpace = chkSpace.Active;
			newConfiguration.IncludeBrackets = chkBrackets.Active;
			newConfiguration.CustomCharacters = txtIncludeChars.Text;
			newConfiguration.CustomExcludeCharacters = txtExcludeChars.Text;
			// A minimum is stored only while its class is checked, so an unchecked class saves 0
			// even if its spin button still shows a value: Digits unchecked with the spin at 3
			// saves DigitsMin = 0.
			newConfiguration.BracketsMin = chkBrackets.Active ? spinBrackets.ValueAsInt : 0;
			newConfiguration.DigitsMin = chkDigits.Active ? spinDigits.ValueAsInt : 0;
			newConfiguration.HighAnsiMin = chkAnsi.Active ? spinAnsi.ValueAsInt : 0;
			newConfiguration.LowerCaseMin = chkLowerCase.Active ? spinLowerCase.ValueAsInt : 0;
			newConfiguration.UpperCaseMin = chkUpperCase.Active ? spinUpperCase.ValueAsInt : 0;
			newConfiguration.MinusMin = chkMinus.Active ? spinMinus.ValueAsInt : 0;
			newConfiguration.SpaceMin = chkSpace.Active ? spinSpace.ValueAsInt : 0;
			newConfiguration.UnderlineMin = chkUnderline.Active ? spinUnderline.ValueAsInt : 0;
			newConfiguration.SpecialCharMin = chkSpecial.Active ? spinSpecial.ValueAsInt : 0;
			// The custom-character minimum depends on whether the include entry has text rather
			// than on a check box, so an empty entry saves 0.
			newConfiguration.CustomCharactersMin = !string.IsNullOrEmpty(txtIncludeChars.Text)
				? spinIncludeChars.ValueAsInt
				: 0;

			// Runs only when the box is checked. It sets XmlCompliant and appends & < > ' and the
			// double quote to ExcludeCharacters, which is a different property from the
			// CustomExcludeCharacters filled from the entry above.
			if (chkXml.Active)
			{
				newConfiguration.XmlCompliant = chkXml.Active;
				newConfiguration.ExcludeCharacters += "&<>'\"";
			}

			newConfiguration.Mode = PasswordGeneratorMode.Advanced;
		}

		/// <summary>
		/// Mirrors the save method field by field but loads each minimum without looking at its
		/// check box, so a class saved unchecked comes back showing 0.
		/// </summary>
		public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
		{
			spinPasswordLength.Value = passwordConfiguration.Length;

			chkUpperCase.Active = passwordConfiguration.IncludeUpperCase;
			chkLowerCase.Active = passwordConfiguration.IncludeLowerCase;
			chkDigits.Active = passwordConfiguration.IncludeDigits;
			chkSpecial.Active = passwordConfiguration.IncludeSpecialChar;
			chkAnsi.Active = passwordConfiguration.IncludeHighAnsi;
			chkMinus.Active = passwordConfiguration.IncludeMinus;
			chkUnderline.Active = passwordConfiguration.IncludeUnderline;
			chkSpace.Active = passwordConfiguration.IncludeSpace;
			chkBrackets.Active = passwordConfiguration.IncludeBrackets;
			chkXml.Active = passwordConfiguration.XmlCompliant;

			txtIncludeChars.Text = passwordConfiguration.CustomCharacters;
			txtExcludeChars.Text = passwordConfiguration.CustomExcludeCharacters;

			spinBrackets.Value = passwordConfiguration.BracketsMin;
			spinDigits.Value = passwordConfiguration.DigitsMin;
			spinAnsi.Value = passwordConfiguration.HighAnsiMin;
			spinLowerCase.Value = passwordConfiguration.LowerCaseMin;
			spinUpperCase.Value = passwordConfiguration.UpperCaseMin;
			spinMinus.Value = passwordConfiguration.MinusMin;
			spinSpace.Value = passwordConfiguration.SpaceMin;
			spinUnderline.Value = passwordConfiguration.UnderlineMin;
			spinSpecial.Value = passwordConfiguration.SpecialCharMin;
			spinIncludeChars.Value = passwordConfiguration.CustomCharactersMin;
		}

		#region Private Methods

		/// <summary>
		/// Each toggle handler enables its class's spin button only while the sending check button
		/// is checked; the cast requires the sender to be a CheckButton.
		/// </summary>
		private void OnToggleUpperCase(object sender, EventArgs args)
		{
			spinUpperCase.Sensitive = ((CheckButton) sender).Active;
		}

		private void OnToggleLowerCase(object sender, EventArgs args)
		{
			spinLowerCase.Sensitive = ((CheckButton) sender).Active;
		}

		private void OnToggleDigits(object sender, EventArgs args)
		{
			spinDigits.Sensitive = ((CheckButton) sender).Active;
		}

		private void OnToggleMinus(object sender, EventArgs args)
		{
			spinMinus.Sensitive = ((CheckButton) sender).Active;
		}

		private void OnToggleUnderline(object sender, EventArgs args)
		{
			spinUnderline.Sensitive = ((CheckButton) sender).Active;
		}

		private void OnToggleSpace(object sender, EventArgs args)
		{
			spinSpace.Sensitive = ((CheckButton) sender).Active;
		}

		private void OnToggleSpecial(object sender, EventArgs args)
		{
			spinSpecial.Sensitive = ((CheckButton) sender).Active;
		}

		private void OnToggleBrackets(object sender, EventArgs args)
		{
			spinBrackets.Sensitive = ((CheckButton) sender).Active;
		}

		/// <summary>
		/// Applies the same rule to the high-ANSI minimum. chkXml and the include entry have no
		/// such handler here.
		/// </summary>
		private void OnToggleAnsi(object sender, EventArgs args)
		{
			spinAnsi.Sensitive = ((CheckButton) sender).Active;
		}

		#endregion Private Methods

		#endregion Methods
	}
}
