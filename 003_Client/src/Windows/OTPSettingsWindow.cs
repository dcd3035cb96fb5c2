/*
 * Dialog for editing one-time-password settings: the key, code size, hash algorithm and time step.
 * When credential selection is allowed, it can instead point at an existing OTP connection taken
 * from the session repository or the private vault list, chosen through a source-mode combo and a
 * credential combo. OnSourceModeChanged fills the credential combo with Connection objects in
 * column 1, and OnSelectedCredentialChanged reads that column back into selectedCredential.
 * Callers can read the result through OTPCredentialId. SourceIndex and currentCredentialSourceMode
 * together decide whether that id is empty.
 */
using Client.Helpers;
using Client.Views.Controls;
using Gdk;
using Gtk;
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Client.Windows
{
	public class OTPSettingsWindow : BaseModalDialog
	{
		
		[Builder.Object] private readonly ComboBox cbCodeSize;
		[Builder.Object] private readonly ComboBox cbCredential;
		[Builder.Object] private readonly ComboBox cbSourceMode;
		[Builder.Object] private readonly ComboBox cbHashAlgorithm;
		[Builder.Object] private readonly Entry txtKey;
		[Builder.Object] private readonly Grid DefaultView;
		[Builder.Object] private readonly SizeGroup sizeGroupCredentialSelect;
		[Builder.Object] private readonly SizeGroup sizeGroupModeSelect;
		[Builder.Object] private readonly SpinButton sbTimeStep;

		private readonly Connection credentialsConnection;

		public OTPSettingsWindow(Connection credentialsConnection, bool allowSelectCredential = false) : this(credentialsConnection, allowSelectCredential, BuilderHelper.CreateBuilder("Windows.OTPSettingsWindow")) { }
		public OTPSettingsWindow( bool allowSelectCredential = false) : this(null, allowSelectCredential, BuilderHelper.CreateBuilder("Windows.OTPSettingsWindow")) { }

		private OTPSettingsWindow(Connection credentialsConnection, bool allowSelectCredential, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.credentialsConnection = credentialsConnection; 
			// Must run after Autoconnect, because the setter reaches into the builder-bound size
			// groups and DefaultView, which are unset before then.
			this.AllowSelectCredential = allowSelectCredential;
			// The visibility toggle is bound to txtKey and receives the same connection the dialog
			// edits, which may be null when the parameterless constructor was used.
			var passwordToggler = new PasswordVisibilityButton(builder.GetObject("butHidePassword").Handle, txtKey);
			passwordToggler.Connection = this.credentialsConnection;
		}

		private Connection[] credentialRepository;
		private Connection[] privateVaultCredentialRepository;
		private Connection selectedCredential;
		private bool allowSelectCredential;

		/// <summary>
		/// Shows or hides every widget in both selection size groups. DefaultView, which holds the
		/// manual OTP fields, stays visible unless selection is allowed and a non-Default source is
		/// chosen.
		/// </summary>
		public bool AllowSelectCredential
		{
			get => this.allowSelectCredential;
			set
			{
				this.allowSelectCredential = value;

				foreach (var item in this.sizeGroupCredentialSelect.Widgets)
				{
					item.Visible = value;
				}
				
				foreach (var item in this.sizeGroupModeSelect.Widgets)
				{
					item.Visible = value;
				}

				this.DefaultView.Visible = !value || this.SelectedSourceMode == OTPCredentialSourceMode.Default;
			}
		}
		
		public string OTPKey
		{
			get => this.txtKey.Text;
			set => this.txtKey.Text = value;
		}

		/// <summary>
		/// Column 1 of the combo model holds the enum value. With no active row the getter returns
		/// the enum's default value.
		/// </summary>
		public OTPCodeSize OTPCodeSize
		{
			get
			{
				if (this.cbCodeSize.GetActiveIter(out var iter))
				{
					return (OTPCodeSize)this.cbCodeSize.Model.GetValue(iter, 1);
				}

				return default;
			}
			set
			{
				// Repopulates the combo with localized enum entries, passing a predicate that
				// picks the entry equal to the assigned value.
				this.cbCodeSize.PopulateLocalized<OTPCodeSize>(selectedValue => selectedValue == value);
			}
		}

		public int OTPTimeStep
		{
			get => this.sbTimeStep.ValueAsInt;
			set => this.sbTimeStep.Value = value;
		}

		public OTPHashAlgorithm OTPHashAlgorithm
		{
			get
			{
				if (this.cbHashAlgorithm.GetActiveIter(out var iter))
				{
					return (OTPHashAlgorithm)this.cbHashAlgorithm.Model.GetValue(iter, 1);
				}

				return default;
			}
			set
			{
				this.cbHashAlgorithm.PopulateLocalized<OTPHashAlgorithm>(selectedValue => selectedValue == value);
			}
		}

		/// <summary>
		/// Empty when nothing is selected, or when SourceIndex is still 0 while the mode is
		/// Default. Otherwise it is the selected connection's ID as a string.
		/// </summary>
		public string OTPCredentialId
		{
			get
			{
				if (this.selectedCredential == null)
				{
					return string.Empty;
				}

				if (this.SourceIndex == 0 && this.currentCredentialSourceMode == OTPCredentialSourceMode.Default)
				{
					return string.Empty;
				}

				return this.selectedCredential.ID.ToString();
			}
			set
			{
				// The setter resets SourceIndex to 0 first, so an empty or unknown id leaves the
				// dialog in the Default state. It does not change the source-mode combo or
				// currentCredentialSourceMode.
				this.SourceIndex = 0;

				if (string.IsNullOrEmpty(value))
				{
					return;
				}

				var connection = ConnectionManager.FindConnection(value);

				if (connection == null)
				{
					return;
				}
				
				// A private connection sets SourceIndex to 2 and is searched in the private vault
				// list, and any other connection sets it to 1 and is searched in the session list.
				// If the id is not in the filtered list, for example because the connection is not
				// OTP or not Manual, the selection is left as it was.
				if (connection.IsPrivate)
				{
					this.SourceIndex = 2;

					foreach (var c in this.PrivateVaultCredentialRepository)
					{
						if (c.ID == value.ToGuid())
						{
							this.SelectedCredential = c;
							return;
						}
					}

					return;
				}
				
				this.SourceIndex = 1;

				foreach (var c in this.CredentialRepository)
				{
					if (c.ID == value.ToGuid())
					{
						this.SelectedCredential = c;
						return;
					}
				}
			}
		}

		/// <summary>
		/// When nothing is selected, the getter falls back to the first entry of the cached list
		/// that matches the current mode. In Default mode it falls back to the dialog's own
		/// connection, after SaveInCredentialConnection has copied the field values into it, so
		/// reading this property can have side effects.
		/// </summary>
		private Connection SelectedCredential
		{
			get
			{
				if (this.selectedCredential == null)
				{
					switch (this.currentCredentialSourceMode)
					{
						case OTPCredentialSourceMode.SessionRepository:
						{
							if (this.credentialRepository.Length != 0)
							{
								this.selectedCredential = this.credentialRepository[0];
							}

							break;
						}

						case OTPCredentialSourceMode.PrivateVault:
						case OTPCredentialSourceMode.PublicVault:
						{
							if (this.privateVaultCredentialRepository.Length != 0)
							{
								this.selectedCredential = this.privateVaultCredentialRepository[0];
							}

							break;
						}

						case OTPCredentialSourceMode.Default:
						{
							if(this.SaveInCredentialConnection())
                            {
								this.selectedCredential = this.credentialsConnection;
                            }

							break;
						}
					}
				}

				return this.selectedCredential;
			}
			set => this.selectedCredential = value;
		}

		#region Repository machinery

		/// <summary>
		/// Filled lazily once per dialog with OTP connections whose credentials are Manual. Later
		/// changes in ConnectionManager are not picked up by an open dialog.
		/// </summary>
		private Connection[] CredentialRepository
		{
			get
			{
				if (this.credentialRepository == null)
				{
					this.credentialRepository = ConnectionManager.Connections
						.Where(x => x.ConnectionType == ConnectionType.OTP && x.Credentials.CredentialType == CredentialResolverConnectionType.Manual)
						.ToArray();
				}

				return this.credentialRepository;
			}
		}

		private Connection[] PrivateVaultCredentialRepository
		{
			get
			{
				if (this.privateVaultCredentialRepository == null)
				{
					this.privateVaultCredentialRepository = PrivateConnectionManager.Connections
						.Where(x => x.ConnectionType == ConnectionType.OTP && x.Credentials.CredentialType == CredentialResolverConnectionType.Manual)
						.ToArray();
				}

				return this.privateVaultCredentialRepository;
			}
		}
		#endregion

		/// <summary>
		/// Reports Default whenever the source combo is hidden or has no active row, so a dialog
		/// without credential selection always behaves as Default.
		/// </summary>
		private OTPCredentialSourceMode SelectedSourceMode
		{
			get
			{
				if (this.cbSourceMode.Visible && this.cbSourceMode.GetActiveIter(out var iter))
				{
					return (OTPCredentialSourceMode)this.cbSourceMode.Model.GetValue(iter, 1);
				}

				return OTPCredentialSourceMode.Default;
			}
		}

		private int SourceIndex { get; set; }

		private OTPCredentialSourceMode currentCredentialSourceMode;

        /// <summary>
        /// When selection is allowed it writes nothing. Otherwise it copies all four field values
        /// into the edited connection's credentials. Either way it returns true.
        /// </summary>
        private bool SaveInCredentialConnection()
        {
			if(this.allowSelectCredential)
            {
				return true;
            }

			this.credentialsConnection.Credentials.OTPCodeSize = this.OTPCodeSize;
			this.credentialsConnection.Credentials.OTPHashAlgorithm = this.OTPHashAlgorithm;
			this.credentialsConnection.Credentials.OTPKey = this.OTPKey;
			this.credentialsConnection.Credentials.OTPTimeStep = this.OTPTimeStep;
			return true;
        }

        /// <summary>
        /// In Default mode the edited connection itself becomes the selection. The other modes read
        /// the Connection stored in column 1 of the active credential row.
        /// </summary>
        private void OnSelectedCredentialChanged(object sender, EventArgs args)
		{
			var model = this.cbCredential.Model;

			switch (this.currentCredentialSourceMode)
			{
				case OTPCredentialSourceMode.Default:
				{
					this.selectedCredential = this.credentialsConnection;
					return;
				}
				case OTPCredentialSourceMode.SessionRepository:
				case OTPCredentialSourceMode.PrivateVault:
				case OTPCredentialSourceMode.PublicVault:
				{
					if (this.cbCredential.GetActiveIter(out var iter))
					{
						this.selectedCredential = (Connection)model.GetValue(iter, 1);
					}

					break;
				}
				default: return;
			}
		}

		private void OnSourceModeChanged(object sender, EventArgs args)
		{
			var persistentCbModel = this.cbCredential.Model as ListStore;
			
			if (!this.cbSourceMode.GetActiveIter(out var iter))
			{
				return;
			}

			this.currentCredentialSourceMode = (OTPCredentialSourceMode)this.cbSourceMode.Model.GetValue(iter, 1);
			// Clearing the selection here makes the SelectedCredential getter pick a fresh default
			// from the newly chosen source.
			this.selectedCredential = null;
			
			this.DefaultView.Visible = this.currentCredentialSourceMode == OTPCredentialSourceMode.Default;

			// The credential picker is shown exactly when the manual fields are hidden.
			foreach (var item in this.sizeGroupCredentialSelect.Widgets)
			{
				item.Visible = !this.DefaultView.Visible;
			}
			
			switch (this.currentCredentialSourceMode)
			{
				case OTPCredentialSourceMode.SessionRepository:
				{
					// The credential combo's model is rebuilt only if it is a ListStore. Each row
					// holds the display name and the Connection object, which
					// OnSelectedCredentialChanged reads back from column 1.
					persistentCbModel?.Clear();

					foreach (var c in this.CredentialRepository)
					{
						persistentCbModel?.AppendValues(c.Name, c);
					}

					break;
				}

				case OTPCredentialSourceMode.PrivateVault:
				case OTPCredentialSourceMode.PublicVault:
				{
					persistentCbModel?.Clear();

					foreach (var c in this.PrivateVaultCredentialRepository)
					{
						persistentCbModel?.AppendValues(c.Name, c);
					}

					break;
				}
				
				case OTPCredentialSourceMode.Default:
				default: return;
			}
		}

		private void ShowPasswordGenerator(object sender, EventArgs args)
		{
			var pwd = UIManager.ShowPasswordGenerator(true);
			// A null or empty result from the generator, as when it is cancelled, keeps the
			// current key.
			this.txtKey.Text = !string.IsNullOrEmpty(pwd) ? pwd : this.txtKey.Text;
		}
	}
}
