/*
 * Common base for the password generator mode views: each is a GTK Grid wrapping a native handle
 * from its builder definition and must copy a PasswordConfiguration into its widgets and back.
 */
using System;

using Daldevel.RemoteDesktopManager.Business;

using Gtk;

using Client.Helpers;


namespace Client.Views.PasswordGenerator
{
	public abstract class PasswordGeneratorModeView : Grid
	{
		#region Constructors

		protected PasswordGeneratorModeView(IntPtr handle) : base(handle)
		{
			// Nothing to do.
		}

		#endregion Constructors

		#region Methods

		public abstract void SaveToPasswordConfiguration(PasswordConfiguration newConfiguration);

		public abstract void LoadPasswordConfigurationIntoView(PasswordConfiguration passwordConfiguration);

		#endregion Methods
	}
}
