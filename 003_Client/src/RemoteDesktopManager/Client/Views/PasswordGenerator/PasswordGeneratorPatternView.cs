/*
 * Lets the user type a pattern or pick one for pattern-based generation, and choose whether its
 * characters are shuffled. At construction, the combo box's list is filled from the most recently
 * used patterns stored in the options, and an info button opens a pattern help window. Save and
 * Load exchange only the pattern text and the shuffle flag.
 */
using System;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

using Gtk;

using Client.Helpers;
using Client.Windows.PasswordGenerator;


namespace Client.Views.PasswordGenerator
{
	public class PasswordGeneratorPatternView : PasswordGeneratorModeView
	{
		#region Properties

		[Builder.Object] private readonly ComboBox cbPattern;
		[Builder.Object] private readonly Entry txtPattern;
		[Builder.Object] private readonly ListStore patternStore;
		[Builder.Object] private readonly CheckButton chkShuffleCharacters;
		[Builder.Object] private readonly Button butPatternInfo;
		[Builder.Object] private readonly Image imgPatternInfo;

		#endregion Properties

		#region Constructors

		public PasswordGeneratorPatternView(PasswordConfiguration passwordConfiguration) : this(passwordConfiguration, BuilderHelper.CreateBuilder("Views.PasswordGenerator.PasswordGeneratorPatternView"))
		{
			// Nothing to do.
		}

		private PasswordGeneratorPatternView(PasswordConfiguration passwordConfiguration, Builder builder) : base(
			builder.GetObject(nameof(PasswordGeneratorPatternView)).Handle)
		{
			builder.Autoconnect(this);
			this.Translate();

			// The info button's icon is set in code rather than in the builder definition.
			imgPatternInfo.Pixbuf = ImageResources.RibbonInformationSmall;

			LoadMruPatterns();
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// The method is public so the list can be refilled after construction, and clearing first
		/// keeps repeated calls from duplicating rows.
		/// </summary>
		public void LoadMruPatterns()
		{
			this.patternStore.Clear();
			// An empty array leaves the list empty; otherwise the rows follow the array's order.
			if (OptionManager.Options.PasswordGenerator.MRUPatternArray.Length != 0)
			{
				foreach (string pattern in OptionManager.Options.PasswordGenerator.MRUPatternArray)
				{
					this.patternStore.AppendValues(pattern);
				}
			}
		}

		public override void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration)
		{
			// Reads the combo box's entry text, so a pattern typed by hand is saved as well as one
			// picked from the list.
			newConfiguration.Pattern = cbPattern.Entry.Text;
			newConfiguration.PatternShuffleCharacters = chkShuffleCharacters.Active;
			newConfiguration.Mode = PasswordGeneratorMode.Pattern;
		}

		public override void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration)
		{
			cbPattern.Entry.Text = passwordConfiguration.Pattern;
			chkShuffleCharacters.Active = passwordConfiguration.PatternShuffleCharacters;
		}

		private void OnPatternInfo(object sender, EventArgs args)
		{
			// A new help window is created each time the info button's handler runs.
			new PatternHelpWindow().Run();
		}

		#endregion Methods
	}
}
