/*
 * Edits the default RDP session settings. The constructor fills each combo's ListStore through
 * EnumHelper.EachLocalizedValue, putting the localized value in column 0 and the enum member in
 * column 1. It then activates the row that equals the current option. Save reads column 1 of each
 * active row back into OptionManager.Options, together with the spin and check values. The
 * keyboard layout works differently: OnKeyboardLayout writes it to the options at once, and Cancel
 * restores the copy taken at construction. Sandboxing is shown as a DefaultBoolean but stored as
 * an ApplicationIntegrationMode, translated both ways by the two GetSandboxingValue overloads.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;

namespace Client.Views.Preferences.SessionTypePreferences
{
    public class RDPSessionTypePreferencesView : BasePreferencesView, Client.Interfaces.ISettingPage
	{
		#region Builder Widgets
		/// <summary>
		/// Its label shows the name of the current layout, updated whenever a new one is picked.
		/// </summary>
		[Builder.Object] private readonly Button butKeyboardLayout;
		[Builder.Object] private readonly CheckButton chkAutoLogOff;
        [Builder.Object] private readonly CheckButton chkDisableLogOffMultipleSelection;
		[Builder.Object] private readonly SpinButton spinWidth;
		[Builder.Object] private readonly SpinButton spinHeight;
		[Builder.Object] private readonly ComboBox cbGatewayTransport;
		[Builder.Object] private readonly ComboBox cbMacroType;
		[Builder.Object] private readonly ComboBox cbCodecLevel;
		[Builder.Object] private readonly ComboBox cbDisplay;
		[Builder.Object] private readonly ComboBox cbMonitor;
		[Builder.Object] private readonly ComboBox cbRemoteDesktopSize;
		[Builder.Object] private readonly ComboBox cbSandboxing;
		[Builder.Object] private readonly ComboBox cbScreenSizingMode;
		
		[Builder.Object] private readonly ComboBox cbUnicode;
		
        /// <summary>
        /// Each store gets rows appended in the constructor, with the displayed value in column 0
        /// and the enum member in column 1; Save and OnRemoteDesktopSizeChange read column 1.
        /// </summary>
        [Builder.Object] private readonly ListStore gatewayTransportStore;
		[Builder.Object] private readonly ListStore macroTypeStore;
		[Builder.Object] private readonly ListStore codecLevelStore;
		[Builder.Object] private readonly ListStore displayStore;
		[Builder.Object] private readonly ListStore monitorStore;
		[Builder.Object] private readonly ListStore remoteDesktopSizeStore;
		[Builder.Object] private readonly ListStore screenSizingModeStore;
		
		[Builder.Object] private readonly ListStore unicodeStore;
		#endregion
		#region Fields
		/// <summary>
		/// This copy is taken at construction because OnKeyboardLayout has already written any new
		/// choice into the options by the time Cancel runs.
		/// </summary>
		private readonly string oldKeyboardLayout;
		#endregion
		#region Constructor
		public RDPSessionTypePreferencesView() : this(BuilderHelper.CreateBuilder("Views.Preferences.SessionTypePreferences.RDPSessionTypePreferencesView"))
		{}

		private RDPSessionTypePreferencesView(Builder builder) : base(builder.GetObject("RDPSessionTypePreferencesView").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			
			Name = "rdp";
			Title = UIResources.butRDP;
			
			oldKeyboardLayout = (string)OptionManager.Options.RDPKeyboardLayout.Clone();
			butKeyboardLayout.Label = RDPService.GetKeyboardLayoutName(OptionManager.Options.RDPKeyboardLayout);
			
			chkAutoLogOff.Active = OptionManager.Options.RDPLogOffWhenDisconnecting;
            chkDisableLogOffMultipleSelection.Active = OptionManager.Options.RDPLogOffDisableOnMultipleSelection;
			// The custom height and width are loaded whatever size mode is stored; whether they
			// can be edited depends on OnRemoteDesktopSizeChange.
			spinHeight.Value = OptionManager.Options.RDPCustomHeight;
			spinWidth.Value = OptionManager.Options.RDPCustomWidth;
			
			// Each callback receives one enum member and its localized value and appends them as a
			// row. It activates the row whose member equals the stored option. If no member
			// matches, the combo stays without an active row and Save leaves that option
			// unchanged.
			EnumHelper.EachLocalizedValue<FreeRDPGatewayTransport>((gatewayTransportMode, value) =>
			                                                       {
			                                                       	var iter = gatewayTransportStore.AppendValues(value, gatewayTransportMode);
			                                                       	
			                                                       	if (gatewayTransportMode == OptionManager.Options.FreeRDPGatewayTransport)
			                                                       	{
			                                                       		cbGatewayTransport.SetActiveIter(iter);
			                                                       	}
			                                                       }, default(FreeRDPGatewayTransport));
			
			EnumHelper.EachLocalizedValue<RDPLogOffMacroType>((macroType, value) =>
			                                                  {
			                                                  	var iter = macroTypeStore.AppendValues(value, macroType);
			                                                  	
			                                                  	if (macroType == OptionManager.Options.RDPLogOffMacroType)
			                                                  	{
			                                                  		cbMacroType.SetActiveIter(iter);
			                                                  	}
			                                                  }, default(RDPLogOffMacroType));
			
			EnumHelper.EachLocalizedValue<FreeRDPCodecLevel>((codecLevel, value) =>
			                                                 {
			                                                 	var iter = codecLevelStore.AppendValues(value, codecLevel);
			                                                 	
			                                                 	if (codecLevel == OptionManager.Options.FreeRDPCodecLevel)
			                                                 	{
			                                                 		cbCodecLevel.SetActiveIter(iter);
			                                                 	}
			                                                 }, FreeRDPCodecLevel.Dynamic);
			
			EnumHelper.EachLocalizedValue<ConnectionDisplayMode>((displayMode, value) =>
			                                                     {
			                                                     	var iter = displayStore.AppendValues(value, displayMode);
			                                                     	
			                                                     	if (displayMode == OptionManager.Options.RDPDisplayMode)
			                                                     	{
			                                                     		cbDisplay.SetActiveIter(iter);
			                                                     	}
			                                                     }, ConnectionDisplayMode.SpanMonitor);
			
			EnumHelper.EachLocalizedValue<DisplayMonitor>((displayMonitor, value) =>
			                                              {
			                                              	var iter = monitorStore.AppendValues(value, displayMonitor);
			                                              	
			                                              	if (displayMonitor == OptionManager.Options.RDPDisplayMonitor)
			                                              	{
			                                              		cbMonitor.SetActiveIter(iter);
			                                              	}
			                                              });

			EnumHelper.EachLocalizedValue<ScreenSize>((screenSize, value) =>
			                                          {
			                                          	var iter = remoteDesktopSizeStore.AppendValues(value, screenSize);
			                                          	
			                                          	if (screenSize == OptionManager.Options.RDPDisplaySize)
			                                          	{
			                                          		cbRemoteDesktopSize.SetActiveIter(iter);
			                                          	}
			                                          });

            // The sandboxing store comes from the combo's model rather than a builder field. If
            // the model is not a ListStore, nothing is appended and TreeIter.Zero is used as the
            // iterator.
            var sandboxingStore = cbSandboxing.Model as ListStore;
			EnumHelper.EachLocalizedValue<DefaultBoolean>((sandboxing, value) =>
			                                                {
			                                                    var iter = sandboxingStore?.AppendValues(value, sandboxing) ?? TreeIter.Zero;
                                                                // The stored ApplicationIntegrationMode is converted
                                                                // to DefaultBoolean before the comparison, so
                                                                // DuplicateProcessTree selects the On row and
                                                                // RawRDPApplicationModeEx the Off row.
                                                                if (sandboxing == GetSandboxingValue(OptionManager.Options.RDPApplicationIntegrationMode))
			                                                    {
			                                                        cbSandboxing.SetActiveIter(iter);
			                                                    }
			                                                });
			
			EnumHelper.EachLocalizedValue<RDPScreenSizingMode>((screenSize, value) =>
			                                                   {
			                                                   		var iter = screenSizingModeStore.AppendValues(value, screenSize);
			                                                   		
			                                                   		if (screenSize == OptionManager.Options.RDPScreenSizingMode)
			                                                   		{
			                                                   			cbScreenSizingMode.SetActiveIter(iter);
			                                                   		}
			                                                   }, RDPScreenSizingMode.MaintainAspectRatio, RDPScreenSizingMode.DoNotChangeAspectRatio, RDPScreenSizingMode.MaximalAspectRatio);
			
			// Unicode input uses the same DefaultBoolean members as sandboxing but has its own
			// store, and it is compared directly with RDPSendInputAsUnicode.
			EnumHelper.EachLocalizedValue<DefaultBoolean>((inputAsUnicode, value) =>
			                                              {
			                                              	var iter = unicodeStore.AppendValues(value, inputAsUnicode);
			                                              	
			                                              	if (inputAsUnicode == OptionManager.Options.RDPSendInputAsUnicode)
			                                              	{
			                                              		cbUnicode.SetActiveIter(iter);
			                                              	}
			                                              }, DefaultBoolean.Default);
		}
		#endregion
		#region Methods
		/// <summary>
		/// Each combo is read only when it has an active row; otherwise its option keeps its
		/// earlier value. The custom width and height are saved whatever size mode is chosen, and
		/// the method always returns true.
		/// </summary>
		public bool Save()
		{
			TreeIter iter;
		    
			if (cbGatewayTransport.GetActiveIter(out iter))
			{
				// The cast relies on the constructor having appended a FreeRDPGatewayTransport in
				// column 1; the other combos below follow the same pattern with their own enum
				// types.
				OptionManager.Options.FreeRDPGatewayTransport = (FreeRDPGatewayTransport)gatewayTransportStore.GetValue(iter, 1);
			}
			
			if (cbMacroType.GetActiveIter(out iter))
			{
				OptionManager.Options.RDPLogOffMacroType = (RDPLogOffMacroType)macroTypeStore.GetValue(iter, 1);
			}
			
			if (cbCodecLevel.GetActiveIter(out iter))
			{
				OptionManager.Options.FreeRDPCodecLevel = (FreeRDPCodecLevel)codecLevelStore.GetValue(iter, 1);
			}
			
			if (cbDisplay.GetActiveIter(out iter))
			{
				OptionManager.Options.RDPDisplayMode = (ConnectionDisplayMode)displayStore.GetValue(iter, 1);
			}
			
			if (cbMonitor.GetActiveIter(out iter))
			{
				OptionManager.Options.RDPDisplayMonitor = (DisplayMonitor)monitorStore.GetValue(iter, 1);
			}
			
			if (cbRemoteDesktopSize.GetActiveIter(out iter))
			{
				OptionManager.Options.RDPDisplaySize = (ScreenSize)remoteDesktopSizeStore.GetValue(iter, 1);
			}
			
			if (cbSandboxing.GetActiveIter(out iter))
			{
				// Reads through cbSandboxing.Model because this store has no builder field, then
				// turns the DefaultBoolean back into an ApplicationIntegrationMode.
				var sandboxingMode = (DefaultBoolean)cbSandboxing.Model.GetValue(iter, 1);
				OptionManager.Options.RDPApplicationIntegrationMode = GetSandboxingValue(sandboxingMode);
			}

			if (cbScreenSizingMode.GetActiveIter(out iter))
			{
				OptionManager.Options.RDPScreenSizingMode = (RDPScreenSizingMode)screenSizingModeStore.GetValue(iter, 1);
			}
			
			if (cbUnicode.GetActiveIter(out iter))
			{
				OptionManager.Options.RDPSendInputAsUnicode = (DefaultBoolean)unicodeStore.GetValue(iter, 1);
			}
			
			OptionManager.Options.RDPCustomHeight = spinHeight.ValueAsInt;
			OptionManager.Options.RDPCustomWidth = spinWidth.ValueAsInt;
			OptionManager.Options.RDPLogOffWhenDisconnecting = chkAutoLogOff.Active;
            OptionManager.Options.RDPLogOffDisableOnMultipleSelection = chkDisableLogOffMultipleSelection.Active;
			
			return true;
		}

		/// <summary>
		/// Only the keyboard layout needs undoing here, because within this class every other
		/// option is written only by Save.
		/// </summary>
		public override void Cancel()
		{
			OptionManager.Options.RDPKeyboardLayout = oldKeyboardLayout;
		}
		
		/// <summary>
		/// Maps DuplicateProcessTree to On and RawRDPApplicationModeEx to Off; every other mode,
		/// including None, shows as Default.
		/// </summary>
		private DefaultBoolean GetSandboxingValue(ApplicationIntegrationMode value)
		{
			switch (value)
			{
				case ApplicationIntegrationMode.DuplicateProcessTree:
					return DefaultBoolean.On;
				case ApplicationIntegrationMode.RawRDPApplicationModeEx:
					return DefaultBoolean.Off;
				default:
					return DefaultBoolean.Default;
			}
		}
		
		/// <summary>
		/// The reverse of the other overload: On and Off map back to their two modes and Default
		/// maps to None. As a result, a stored mode other than those two is shown as Default and
		/// becomes None if the page is saved.
		/// </summary>
		private ApplicationIntegrationMode GetSandboxingValue(DefaultBoolean value)
		{
			switch (value)
			{
				case DefaultBoolean.On:
					return ApplicationIntegrationMode.DuplicateProcessTree;
				case DefaultBoolean.Off:
					return ApplicationIntegrationMode.RawRDPApplicationModeEx;
			}
			
			return ApplicationIntegrationMode.None;
		}
		#endregion
		#region Events
		/// <summary>
		/// Enables the custom width and height spin buttons only when the selected size is
		/// ScreenSize.Custom. Choosing Custom enables both, and any other size disables both; with
		/// no active row their sensitivity stays as it was.
		/// </summary>
		private void OnRemoteDesktopSizeChange(object sender, EventArgs args)
		{
			TreeIter iter;
			if (cbRemoteDesktopSize.GetActiveIter(out iter))
			{
				spinHeight.Sensitive = spinWidth.Sensitive = (ScreenSize)remoteDesktopSizeStore.GetValue(iter, 1) == ScreenSize.Custom;
			}
		}
		
		/// <summary>
		/// If the selector reports no choice, nothing changes. Otherwise the chosen layout goes
		/// into the options at once, without waiting for Save, and the button label shows the
		/// layout's name from RDPService.
		/// </summary>
		private void OnKeyboardLayout(object sender, EventArgs args)
		{
			string keyboardLayout;
			if (!UIManager.ShowKeyboardSelector(out keyboardLayout))
			{
				return;
			}
			
			OptionManager.Options.RDPKeyboardLayout = keyboardLayout;
			butKeyboardLayout.Label = RDPService.GetKeyboardLayoutName(keyboardLayout);
		}
		#endregion
	}
}
