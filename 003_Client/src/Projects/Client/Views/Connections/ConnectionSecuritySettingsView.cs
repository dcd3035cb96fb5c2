/*
 * Builds a settings page from a GTK builder definition that shows and edits one connection's
 * security options: check-out behavior, time-based usage limits by weekday and hour range, and two
 * credential-related flags. The constructor binds the widgets, then LoadSettings fills the combo
 * boxes with localized enum values and sets the checkboxes, spin buttons and frame visibility from
 * the connection. The change handlers show, hide, enable or disable dependent controls as the user
 * picks combo entries. Save copies the widget states back onto the same Connection instance and
 * returns true, and the connection is not modified before it is called.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Client.Views.Connections
{
	public class ConnectionSecuritySettingsView : Grid, ISettingPage
	{
		#region UI Components

		[Builder.Object] private readonly Frame frameGeneral;
		[Builder.Object] private readonly ComboBox cbCheckoutMode;
		/// <summary>
		/// Save and the change handlers read each combo's enum value from column 1 of this store,
		/// using the active row of the combo with the matching name.
		/// </summary>
		[Builder.Object] private readonly ListStore storeCheckoutMode;
		[Builder.Object] private readonly ComboBox cbCheckoutPrompt;
		[Builder.Object] private readonly ListStore storeCheckoutPrompt;
		[Builder.Object] private readonly ComboBox cbAllowOffline;
		[Builder.Object] private readonly ListStore storeAllowOffline;

		[Builder.Object] private readonly Frame frameTimeBasedUsage;
		[Builder.Object] private readonly ComboBox cbDays;
		[Builder.Object] private readonly ListStore storeDays;
		/// <summary>
		/// Shown only while the days combo is set to CustomDays; see OnDaysChange.
		/// </summary>
		[Builder.Object] private readonly Grid gridDays;
		[Builder.Object] private readonly CheckButton chkMonday;
		[Builder.Object] private readonly CheckButton chkTuesday;
		[Builder.Object] private readonly CheckButton chkWednesday;
		[Builder.Object] private readonly CheckButton chkThursday;
		[Builder.Object] private readonly CheckButton chkFriday;
		[Builder.Object] private readonly CheckButton chkSaturday;
		[Builder.Object] private readonly CheckButton chkSunday;
		[Builder.Object] private readonly ComboBox cbTime;
		[Builder.Object] private readonly ListStore storeTime;
		/// <summary>
		/// Shown only while the time combo is set to CustomHours; see OnTimeChange.
		/// </summary>
		[Builder.Object] private readonly Grid gridTime;
		[Builder.Object] private readonly SpinButton spinStartHour;
		[Builder.Object] private readonly SpinButton spinStartMinute;
		[Builder.Object] private readonly SpinButton spinEndHour;
		[Builder.Object] private readonly SpinButton spinEndMinute;

		[Builder.Object] private readonly Frame frameOther;
		[Builder.Object] private readonly CheckButton chkAllowPasswordInVariable;
		[Builder.Object] private readonly CheckButton chkAllowRevealCredentials;
		#endregion

		private readonly Connection connection;

		public ConnectionSecuritySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSecuritySettingsView"))
		{
		}

		/// <summary>
		/// Autoconnect must run before LoadSettings, because the [Builder.Object] fields are only
		/// assigned by it and LoadSettings dereferences them.
		/// </summary>
		private ConnectionSecuritySettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.connection = connection;
			this.LoadSettings();
		}

		/// <summary>
		/// Formats the start spin buttons as a TimeSpan string, for example 8 and 30 give
		/// "08:30:00", which LoadSettings later reads back with DateTime.TryParse.
		/// </summary>
		private string StartTime
		{
			get
			{
				TimeSpan start = new TimeSpan(this.spinStartHour.ValueAsInt, this.spinStartMinute.ValueAsInt, 0);
				return start.ToString();
			}
		}

		private string EndTime
		{
			get
			{
				TimeSpan end = new TimeSpan(this.spinEndHour.ValueAsInt, this.spinEndMinute.ValueAsInt, 0);
				return end.ToString();
			}
		}

		#region ISettingPage implementation

		/// <summary>
		/// Each combo overwrites its setting only when it has an active row, so an empty selection
		/// keeps the stored value. Disabling a combo in the handlers does not stop it being saved
		/// here.
		/// </summary>
		public bool Save()
		{
			if (this.cbCheckoutMode.GetActiveIter(out TreeIter iter))
			{
				this.connection.Security.CheckOutMode = (CheckOutMode)this.storeCheckoutMode.GetValue(iter, 1);
			}

			if (this.cbCheckoutPrompt.GetActiveIter(out TreeIter checkoutModeIter))
			{
				this.connection.Security.CheckOutCommentMode = (CheckOutCommentMode)this.storeCheckoutPrompt.GetValue(checkoutModeIter, 1);
			}

			if (this.cbAllowOffline.GetActiveIter(out TreeIter allowOfflineIter))
			{
				this.connection.Security.AllowOffline = (AllowOffline)this.storeAllowOffline.GetValue(allowOfflineIter, 1);
			}

			if (this.cbDays.GetActiveIter(out TreeIter dayIter))
			{
				this.connection.Security.TimeBasedUsageDays = (TimeBasedConnectionUsageDays)this.storeDays.GetValue(dayIter, 1);
			}

			// Starts at zero, so any choice other than CustomDays stores an empty mask and
			// discards earlier day picks. The check reads TimeBasedUsageDays after it was just
			// updated from the combo, so this block must stay after it.
			Days days = 0;
			if (this.connection.Security.TimeBasedUsageDays == TimeBasedConnectionUsageDays.CustomDays)
			{
				if (this.chkMonday.Active)
				{
					days |= Days.Monday;
				}
				if (this.chkTuesday.Active)
				{
					days |= Days.Tuesday;
				}
				if (this.chkWednesday.Active)
				{
					days |= Days.Wednesday;
				}
				if (this.chkThursday.Active)
				{
					days |= Days.Thursday;
				}
				if (this.chkFriday.Active)
				{
					days |= Days.Friday;
				}
				if (this.chkSaturday.Active)
				{
					days |= Days.Saturday;
				}
				if (this.chkSunday.Active)
				{
					days |= Days.Sunday;
				}
			}

			// Stored as the int bit mask, for example Monday and Friday checked give Days.Monday |
			// Days.Friday; LoadSettings decodes it with HasFlag.
			this.connection.Security.SelectedDayOfWeek = (int)days;

			if (this.cbTime.GetActiveIter(out TreeIter timeIter))
			{
				this.connection.Security.TimeBasedUsageHours = (TimeBasedConnectionUsageHours)this.storeTime.GetValue(timeIter, 1);
			}

			// Only CustomHours keeps a time range; any other choice clears both times to
			// String.Empty.
			if (this.connection.Security.TimeBasedUsageHours == TimeBasedConnectionUsageHours.CustomHours)
			{
				this.connection.Security.TimeBasedUsageStartTime = this.StartTime;
				this.connection.Security.TimeBasedUsageEndTime = this.EndTime;
			}
			else
			{
				this.connection.Security.TimeBasedUsageStartTime = String.Empty;
				this.connection.Security.TimeBasedUsageEndTime = String.Empty;
			}
			
			this.connection.AllowPasswordVariable = this.chkAllowPasswordInVariable.Active;
			// The reveal-credentials checkbox maps to AllowClipboard, the same pairing
			// LoadSettings uses.
			this.connection.AllowClipboard = this.chkAllowRevealCredentials.Active;

			return true;
		}

		#endregion

		private void LoadSettings()
		{
			// The check-out group is shown only when connection state is supported and
			// PrivateConnectionManager is not current.
			this.frameGeneral.Visible = ConnectionStateManager.IsSupported && !PrivateConnectionManager.IsCurrent;
			// The predicate marks the entry that matches the connection's current value as the
			// selected one.
			EnumHelper.PopulateLocalized<CheckOutMode>(this.cbCheckoutMode, value => value == this.connection.Security.CheckOutMode);
			EnumHelper.PopulateLocalized<CheckOutCommentMode>(this.cbCheckoutPrompt, value => value == this.connection.Security.CheckOutCommentMode);
			EnumHelper.PopulateLocalized<AllowOffline>(this.cbAllowOffline, value => value == this.connection.Security.AllowOffline);

			// When PrivateConnectionService is current, the three check-out combos stay visible
			// but cannot be edited.
			if (PrivateConnectionService.IsCurrent)
			{
				this.cbCheckoutMode.Sensitive = this.cbCheckoutPrompt.Sensitive = this.cbAllowOffline.Sensitive = false;
			}

			// The time-based group is hidden when the data source lacks time-based access and for
			// contact, document, credential and data entry types.
			this.frameTimeBasedUsage.Visible = DataSourceService.DataSource.SupportTimeBasedAccess && !this.connection.IsContactType() && !this.connection.IsDocumentType() && !this.connection.IsCredentialType() && !this.connection.IsDataEntryType();
			EnumHelper.PopulateLocalized<TimeBasedConnectionUsageDays>(this.cbDays, value => value == this.connection.Security.TimeBasedUsageDays);
			EnumHelper.PopulateLocalized<TimeBasedConnectionUsageHours>(this.cbTime, value => value == this.connection.Security.TimeBasedUsageHours);

			// Decodes the bit mask that Save stores into the seven day checkboxes.
			Days days = (Days)this.connection.Security.SelectedDayOfWeek;
			this.chkMonday.Active = ((Days)days).HasFlag(Days.Monday);
			this.chkTuesday.Active = ((Days)days).HasFlag(Days.Tuesday);
			this.chkWednesday.Active = ((Days)days).HasFlag(Days.Wednesday);
			this.chkThursday.Active = ((Days)days).HasFlag(Days.Thursday);
			this.chkFriday.Active = ((Days)days).HasFlag(Days.Friday);
			this.chkSaturday.Active = ((Days)days).HasFlag(Days.Saturday);
			this.chkSunday.Active = ((Days)days).HasFlag(Days.Sunday);

			// The TryParse result is ignored: when parsing fails, startTime keeps the default
			// DateTime, so the start spins show 00:00.
			DateTime.TryParse(this.connection.Security.TimeBasedUsageStartTime, out DateTime startTime);
			this.spinStartHour.Value = startTime.Hour;
			this.spinStartMinute.Value = startTime.Minute;

			// An end time that cannot be parsed, such as the empty value Save writes for
			// non-custom hours, falls back to 23:59, so the form opens on a full-day range.
			if (DateTime.TryParse(this.connection.Security.TimeBasedUsageEndTime, out DateTime endTime))
			{
				this.spinEndHour.Value = endTime.Hour;
				this.spinEndMinute.Value = endTime.Minute;
			}
			else
			{
				this.spinEndHour.Value = 23;
				this.spinEndMinute.Value = 59;
			}

			// The other group is hidden for contact, document, data entry and group types and for
			// tunnels.
			this.frameOther.Visible = !this.connection.IsContactType() && !this.connection.IsDocumentType() && !this.connection.IsDataEntryType() && !this.connection.IsGroupType() && this.connection.ConnectionType != ConnectionType.Tunnel;
			this.chkAllowRevealCredentials.Active = this.connection.AllowClipboard;
			// Visible only when the data source supports security, and editable only in the
			// enterprise edition.
			this.chkAllowRevealCredentials.Visible = ConnectionService.DataSource.IsSecuritySupported;
			this.chkAllowRevealCredentials.Sensitive = RegistrationService.IsEnterpriseEdition;

			this.chkAllowPasswordInVariable.Active = this.connection.AllowPasswordVariable;
			// Visible for private connections or when the current role may view this connection's
			// password.
			this.chkAllowPasswordInVariable.Visible = this.connection != null && (this.connection.IsPrivate || SecurityRoleManager.CanViewPassword(this.connection));
			this.chkAllowPasswordInVariable.Sensitive = !ConnectionService.DataSourceSettings.DisablePasswordVariable;
		}

		#region GTK

		/// <summary>
		/// Returns early when no row is active. For credential connections, the prompt combo is
		/// enabled only when the mode is neither Off nor Automatic, and for other types it is
		/// always enabled. For example, a credential set to Automatic disables it. Allow-offline is
		/// disabled for Required and Forbidden.
		/// </summary>
		private void OnCheckoutModeChange(object sender, EventArgs args)
		{
			if (!this.cbCheckoutMode.GetActiveIter(out TreeIter iter))
			{
				return;
			}
			CheckOutMode mode = (CheckOutMode)this.storeCheckoutMode.GetValue(iter, 1);
			bool enabledCheckOutPrompt = this.connection.ConnectionType != ConnectionType.Credential || (mode != CheckOutMode.Off && mode != CheckOutMode.Automatic);
			this.cbCheckoutPrompt.Sensitive = enabledCheckOutPrompt;

			bool enabledAllowOffline = mode != CheckOutMode.Required && mode != CheckOutMode.Forbidden;
			this.cbAllowOffline.Sensitive = enabledAllowOffline;
		}

		/// <summary>
		/// Shows the weekday checkboxes only for CustomDays, and does nothing when no row is
		/// active.
		/// </summary>
		private void OnDaysChange(object sender, EventArgs args)
		{
			if (!this.cbDays.GetActiveIter(out TreeIter iter))
			{
				return;
			}

			TimeBasedConnectionUsageDays timeBasedUsage = (TimeBasedConnectionUsageDays)this.storeDays.GetValue(iter, 1);
			this.gridDays.Visible = timeBasedUsage == TimeBasedConnectionUsageDays.CustomDays;
		}

		/// <summary>
		/// Shows the hour and minute spins only for CustomHours, and does nothing when no row is
		/// active.
		/// </summary>
		private void OnTimeChange(object sender, EventArgs args)
		{
			if (!this.cbTime.GetActiveIter(out TreeIter iter))
			{
				return;
			}

			TimeBasedConnectionUsageHours timeBasedUsage = (TimeBasedConnectionUsageHours)this.storeTime.GetValue(iter, 1);
			this.gridTime.Visible = timeBasedUsage == TimeBasedConnectionUsageHours.CustomHours;
		}

		#endregion
	}
}
