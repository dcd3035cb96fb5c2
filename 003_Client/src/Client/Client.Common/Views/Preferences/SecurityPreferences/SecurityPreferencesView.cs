/*
 * Edits lock and offline security settings. The constructor copies the current options into the
 * controls, the toggle and text-change handlers record what the user touched, and Save validates
 * and then applies only the changes those flags call for. The application password, the iteration
 * count chosen in AdvancedApplicationPasswordWindow and the offline security mode each go to their
 * own service call, while the lock-on-minimize and idle settings are always copied back. The
 * Initialized flag keeps the constructor's own selection of the enhanced security radio from
 * counting as a user change.
 */
using System;
using System.IO;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Preferences.SecurityPreferences
{
	public class SecurityPreferencesView : BasePreferencesView, ISettingPage
	{
		#region Builder Widgets
		[Builder.Object] private readonly Box boxIdleDelay;
		[Builder.Object] private readonly Button butAdvancedApplicationPasswordOptions;
		[Builder.Object] private readonly CheckButton chkApplicationPasswordEncrypt;
		[Builder.Object] private readonly CheckButton chkLockWhenIdle;
		[Builder.Object] private readonly CheckButton chkLockWhenMinimized;
		[Builder.Object] private readonly CheckButton chkPromptForOfflineAccess;
		[Builder.Object] private readonly Grid gridApplicationPassword;
		[Builder.Object] private readonly Grid gridEnhancedSecurity;
		[Builder.Object] private readonly RadioButton rbDefaultSecurity;
		[Builder.Object] private readonly RadioButton rbEnhancedSecurity;
		[Builder.Object] private readonly RadioButton rbNoPassword;
		[Builder.Object] private readonly RadioButton rbPasswordComputer;
		[Builder.Object] private readonly RadioButton rbPasswordApplication;
		[Builder.Object] private readonly SpinButton sbIdleDelay;
		[Builder.Object] private readonly Entry txtConfirmPassword;
		[Builder.Object] private readonly Entry txtNewPassword;
		[Builder.Object] private readonly Entry txtOfflineConfirmPassword;
		[Builder.Object] private readonly Entry txtOfflineNewPassword;
		#endregion
		#region Fields
		/// <summary>
		/// True only when the page opened with a custom application password. It is cleared when
		/// the application password radio toggles, and IsValid uses it to decide whether an empty
		/// new password may keep the existing one.
		/// </summary>
		private bool isApplicationPasswordCustomCheckedOriginalValue;
		#endregion
		#region Constructor
		public SecurityPreferencesView() : this(BuilderHelper.CreateBuilder("Views.Preferences.SecurityPreferences.SecurityPreferencesView"))
		{}

		private SecurityPreferencesView(Builder builder) : base(builder.GetObject("SecurityPreferencesView").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			
			Name = "securityPreferences";
			Title = UIResources.lblSecurity;
			
			// The iteration count read from the current encryption info is kept twice so Save can
			// tell whether the advanced dialog changed it.
			Iterations = GetIterationCount(OptionManager.Options.EncryptionInfo);
			OldIterationCount = Iterations;
			chkLockWhenMinimized.Active = OptionManager.Options.AutoLockOnMinimize;
			chkLockWhenIdle.Active = OptionManager.Options.AutoLockOnIdle;
			sbIdleDelay.Value = (double)OptionManager.Options.AutoLockTimeOut;
			
			// If both lock capabilities are reported, the computer password radio is chosen; if
			// only the application one is, the application radio is chosen; if neither is, no
			// radio is set here.
			if (LockService.CanLockWithApplicationPassword)
			{
				if (LockService.CanLockWithWindowsPassword)
				{
					rbPasswordComputer.Active = true;
				}
				else
				{
					rbPasswordApplication.Active = true;
					// This is set after the radio is activated, so if OnApplicationPassword runs
					// on that toggle and clears the flag, this line restores it.
					isApplicationPasswordCustomCheckedOriginalValue = true;
					chkApplicationPasswordEncrypt.Active = OptionManager.Options.ApplicationPasswordEncrypt;
				}
			}
			
			if (OptionManager.Options.OfflineSecurity == OfflineSecurity.Password)
			{
				rbEnhancedSecurity.Active = true;
				chkPromptForOfflineAccess.Active = OptionManager.Options.PromptForOfflineAccess;
			}
			
			// From here on, OnEnhancedSecurity counts radio toggles as user changes; the toggle
			// caused by setting rbEnhancedSecurity above came earlier and is ignored.
			Initialized = true;
		}
		#endregion
		#region Properties
		private bool ApplicationPasswordChanged { get; set; }
		
		private OfflineSecurity CurrentSecurityMode
		{ get { return rbEnhancedSecurity.Active ? OfflineSecurity.Password : OfflineSecurity.Default; } }
		
		private bool Initialized { get; }
		
		private int Iterations { get; set; }
		
		private bool OfflineSecurityChanged { get; set; }
		
		private int OldIterationCount { get; }
		#endregion
		#region Methods
		/// <summary>
		/// Returns false without touching any option when IsValid fails. In the application
		/// password branch, a changed password replaces the stored logon using the current
		/// Iterations. An unchanged password with a new iteration count regenerates the encryption
		/// info from the existing password and re-encrypts the passphrase files.
		/// </summary>
		public bool Save()
		{
			if (!IsValid())
			{
				return false;
			}
		
			if (rbPasswordApplication.Active)
			{
				if (ApplicationPasswordChanged)
				{
					LockService.ClearApplicationLogon();
					OptionManager.Options.ApplicationPasswordEncrypt = chkApplicationPasswordEncrypt.Active;
					LockService.SaveApplicationLogon(txtNewPassword.Text, Iterations);
				}
				else if (Iterations != OldIterationCount)
				{
					AdvancedEncryptionManager.GenerateEncryptionInfo(OptionManager.Options.ApplicationPassword.FromSecureString(), Iterations);
					BusinessManager.SecurityProviderService.EncryptPassphraseFiles(confirmation: true);
				}
			}
			else if (rbPasswordComputer.Active)
			{
				// The computer password path stores LockService.IntegratedValue as the logon with
				// a fixed 1000 iterations, not the Iterations chosen in the dialog.
				LockService.ClearApplicationLogon();
				LockService.SaveApplicationLogon(LockService.IntegratedValue, 1000);
			}
			else
			{
				LockService.ClearApplicationLogon();
			}
			
			OptionManager.Options.AutoLockOnMinimize = chkLockWhenMinimized.Active;
			OptionManager.Options.AutoLockOnIdle = chkLockWhenIdle.Active;
			OptionManager.Options.AutoLockTimeOut = sbIdleDelay.ValueAsInt;
			OptionManager.Options.PromptForOfflineAccess = chkPromptForOfflineAccess.Active;
			// Offline security changes only if the mode radio was toggled after construction or an
			// offline password field was edited; the new mode comes from CurrentSecurityMode.
			if (OfflineSecurityChanged)
			{
				OfflineManager.ChangeOfflineSecurity(CurrentSecurityMode, txtOfflineNewPassword.Text, chkPromptForOfflineAccess.Active);
			}
			
			return true;
		}

		/// <summary>
		/// Returns 1000 for null or empty input. Otherwise it base64-decodes the string, skips the
		/// first byte and reads the next four bytes as an Int32 in the machine's byte order.
		/// </summary>
		private static int GetIterationCount(string encryptionInfo)
		{
			if (string.IsNullOrEmpty(encryptionInfo))
			{
				return 1000;
			}
			
			using (var ms = new MemoryStream(Convert.FromBase64String(encryptionInfo)))
			{
				ms.ReadByte();
				var iteMemory = new byte[sizeof(int)];
				ms.Read(iteMemory, 0, iteMemory.Length);
				return BitConverter.ToInt32(iteMemory, 0) ;
			}
		}
		
		private bool IsValid()
		{
		    // An empty new password with the application password radio is accepted only when the
		    // page opened in that mode, the password fields were not edited and the encrypt
		    // checkbox still matches the saved option; in that case the stored password stays.
		    if (rbPasswordApplication.Active && String.IsNullOrEmpty(txtNewPassword.Text))
			{
			    if (ApplicationPasswordChanged
			        || !isApplicationPasswordCustomCheckedOriginalValue
			        || chkApplicationPasswordEncrypt.Active != OptionManager.Options.ApplicationPasswordEncrypt)
			    {
			        UIManager.ShowErrorMessage(MsgResources.TheApplicationMasterPasswordIsRequired);
			        return false;
			    }
			}
			
			// The confirmation is compared only when a new password was typed.
			if (rbPasswordApplication.Active && !String.IsNullOrEmpty(txtNewPassword.Text) && txtConfirmPassword.Text != txtNewPassword.Text)
			{
			    UIManager.ShowErrorMessage(MsgResources.TheApplicationMasterPasswordDoesNotMatch);
			    return false;
			}
			
			return true;
		}
		#endregion
		#region Events
		/// <summary>
		/// Passes the current count to the modal dialog and takes its value back only on Ok; the
		/// finally block destroys the window even if Run throws.
		/// </summary>
		private void OnAdvancedOptions(object sender, EventArgs args)
		{
			var window = new AdvancedApplicationPasswordWindow();
			window.Iterations = Iterations;
			try
			{
			    if (window.Run() == (int)ResponseType.Ok)
			    {
			        Iterations = window.Iterations;
			    }
			}
			finally
			{
				window.Destroy();
			}
		}
		
		private void OnApplicationPassword(object sender, EventArgs args)
		{
			// Any toggle of this radio clears the flag, so switching away and back still requires
			// a new password in IsValid.
			isApplicationPasswordCustomCheckedOriginalValue = false;
			var button = (RadioButton)sender;
			gridApplicationPassword.Sensitive = button.Active;
		}
		
		private void OnApplicationPasswordEncrypt(object sender, EventArgs args)
		{
			butAdvancedApplicationPasswordOptions.Visible = chkApplicationPasswordEncrypt.Active;
		}
		
		private void OnEnhancedSecurity(object sender, EventArgs args)
		{
			var button = (RadioButton)sender;
			if (Initialized)
			{
				OfflineSecurityChanged = true;
			}
			
			gridEnhancedSecurity.Sensitive = button.Active;
		}
		
		private void OnLockWhenIdle(object sender, EventArgs args)
		{
			var chk = (CheckButton)sender;
			boxIdleDelay.Sensitive = chk.Active;
		}
		
		private void OnOfflinePasswordChanged(object sender, EventArgs args)
		{
			OfflineSecurityChanged = true;
		}
		
		private void OnPasswordChanged(object sender, EventArgs args)
		{
			ApplicationPasswordChanged = true;
		}
		#endregion
	}

	public class AdvancedApplicationPasswordWindow : BaseModalDialog
	{
		// Builder widget 
		[Builder.Object] private readonly SpinButton numIterations;

		public AdvancedApplicationPasswordWindow() : this(BuilderHelper.CreateBuilder("Views.Preferences.SecurityPreferences.AdvancedApplicationPasswordWindow")) {}

		private AdvancedApplicationPasswordWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
		}

		/// <summary>
		/// The setter ignores values outside the spin button's adjustment range, and the dialog
		/// then keeps the spin button's initial value.
		/// </summary>
		public int Iterations
		{
			get { return numIterations.ValueAsInt; }
			set
			{
				if (value >= numIterations.Adjustment.Lower && value <= numIterations.Adjustment.Upper)
				{
					numIterations.Value = value;
				}
			}
		}
	}
}
