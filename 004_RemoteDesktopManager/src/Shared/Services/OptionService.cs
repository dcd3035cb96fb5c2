using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a option service.
    /// </summary>
    public partial class OptionService : IOptionService
    {
        /// <summary>
        /// Gets a value indicating whether check for update include beta.
        /// </summary>
        /// <value>The check for update include beta.</value>
        public bool CheckForUpdateIncludeBeta
        {
            // Every getter here reads OptionManager.Options again on each access and keeps no
            // copy, so values follow whatever the manager holds after LoadOptions.
            get
            {
                return OptionManager.Options.CheckForUpdateIncludeBeta;
            }
        }
        /// <summary>
        /// Gets the type check for update.
        /// </summary>
        /// <value>The type check for update.</value>
        public AutoUpdateType CheckForUpdateType
        {
            get
            {
                return OptionManager.Options.CheckForUpdateType;
            }
        }
        /// <summary>
        /// Gets the command line code page.
        /// </summary>
        /// <value>The command line code page.</value>
        public int CommandLineCodePage
        {
            get
            {
                return OptionManager.Options.CommandLineCodePage;
            }
        }
        /// <summary>
        /// Gets or sets the connection status report selected ids.
        /// </summary>
        /// <value>The connection status report selected ids.</value>
        public string[] ConnectionStatusReportSelectedStatusIDs
        {
            get
            {
                // The array is returned as OptionManager.Options holds it; this service makes no
                // defensive copy of its own.
                return OptionManager.Options.ConnectionStatusReportSelectedStatusIDs;
            }
            set
            {
                // The setters in this class only assign on OptionManager.Options and never call a
                // save. Persisting the change is left to a later SaveOptions call.
                OptionManager.Options.ConnectionStatusReportSelectedStatusIDs = value;
            }
        }
        /// <summary>
        /// Gets or sets the copy option.
        /// </summary>
        /// <value>The copy option.</value>
        public ConnectionCopyParameters CopyOptionParameters
        {
            get
            {
                return OptionManager.Options.CopyOptionParameters;
            }
            set
            {
                // This only assigns; saving is left to SaveOptions, as for the other setters.
                OptionManager.Options.CopyOptionParameters = value;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether resolve variables in copy option.
        /// </summary>
        /// <value>The Copy Option Resolve Variables.</value>
        public bool CopyOptionResolveVariables
        {
            get
            {
                return OptionManager.Options.CopyOptionResolveVariables;
            }
            set
            {
                // This only assigns; saving is left to SaveOptions.
                OptionManager.Options.CopyOptionResolveVariables = value;
            }
        }
        /// <summary>
        /// Gets the default FTP application.
        /// </summary>
        /// <value>The default FTP application.</value>
        public FtpApplication DefaultFtpApplication
        {
            get
            {
                return OptionManager.Options.DefaultFtpApplication;
            }
        }
        /// <summary>
        /// Gets the default LogMeIn application.
        /// </summary>
        /// <value>The default LogMeIn application.</value>
        public WebBrowserApplication DefaultLogMeInApplication
        {
            get
            {
                return OptionManager.Options.DefaultLogMeInApplication;
            }
        }
        /// <summary>
        /// Gets a value indicating whether to open embedded by default.
        /// </summary>
        /// <value>The default open embedded.</value>
        public bool DefaultOpenEmbedded
        {
            get
            {
                return OptionManager.Options.DefaultOpenEmbedded;
            }
        }
        /// <summary>
        /// Gets the default VNC application.
        /// </summary>
        /// <value>The default VNC application.</value>
        public VNCType DefaultVNCApplication
        {
            get
            {
                return OptionManager.Options.DefaultVNCApplication;
            }
        }
        /// <summary>
        /// Gets the default display mode.
        /// </summary>
        /// <value>The default display mode.</value>
        public VNCSelectDisplayMode DefaultVNCSelectDisplayMode
        {
            get
            {
                return OptionManager.Options.DefaultVNCSelectDisplayMode;
            }
        }
        /// <summary>
        /// Gets the default web browser application.
        /// </summary>
        /// <value>The default web browser application.</value>
        public WebBrowserApplication DefaultWebBrowserApplication
        {
            get
            {
                return OptionManager.Options.DefaultWebBrowserApplication;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the execute typing macro balloon is disabled.
        /// </summary>
        /// <value>The disable execute typing macro balloon.</value>
        public bool DisableExecuteTypingMacroBalloon
        {
            get
            {
                return OptionManager.Options.DisableExecuteTypingMacroBalloon;
            }
        }
        /// <summary>
        /// Gets a value indicating if we should disabled the multithread loading feature. 
        /// </summary>
        /// <value>The disable multi thread loading.</value>
        public bool DisableMultiThreadLoading
        {
            get
            {
                return OptionManager.Options.DisableMultiThreadLoading;
            }
            set
            {
                // This only assigns; saving is left to SaveOptions.
                OptionManager.Options.DisableMultiThreadLoading = value;
            }
        }
        /// <summary>
        /// Gets the FreeRDP codec level.
        /// </summary>
        /// <value>The FreeRDP codec level.</value>
        public FreeRDPCodecLevel FreeRDPCodecLevel
        {
            get
            {
                return OptionManager.Options.FreeRDPCodecLevel;
            }
        }
        /// <summary>
        /// Gets the type of the free RDP gate way transport.
        /// </summary>
        /// <value>The type of the free RDP gate way transport.</value>
        public FreeRDPGatewayTransport FreeRDPGatewayTransport
        {
            get
            {
                return OptionManager.Options.FreeRDPGatewayTransport;
            }
        }
        /// <summary>
        /// Gets the Google Authenticator account name override.
        /// </summary>
        /// <value>The GoogleAuthenticatorAccountNameOverride.</value>
        public string GoogleAuthenticatorAccountNameOverride
        {
            get
            {
                return OptionManager.Options.GoogleAuthenticatorAccountNameOverride;
            }
        }
        /// <summary>
        /// Gets the HTTP browser linker application key.
        /// </summary>
        /// <value>The HTTP browser linker application key.</value>
        public string HttpBrowserLinkerApplicationKey
        {
            get
            {
                // This comes from OptionManager.OptionExtension rather than Options, so it sits
                // with the extension settings and SaveOptionExtension.
                return OptionManager.OptionExtension.HttpBrowserLinkerApplicationKey;
            }
        }
        /// <summary>
        /// Gets the key pass delay.
        /// </summary>
        /// <value>The key pass delay.</value>
        public int KeePassDelay
        {
            get
            {
                return OptionManager.Options.KeePassDelay;
            }
        }
        /// <summary>
        /// Gets the LogMeIn process time.
        /// </summary>
        /// <value>The LogMeIn process time.</value>
        public int LogMeInProcessTime
        {
            get
            {
                return OptionManager.Options.LogMeInProcessTime;
            }
        }
        /// <summary>
        /// Gets the mru password pattern maximum item.
        /// </summary>
        /// <value>The mru password pattern count.</value>
        public int MRUPasswordPatternMaxItem
        {
            get
            {
                return OptionManager.Options.MRUPasswordPatternMaxItem;
            }
        }
        /// <summary>
        /// Gets the notification expiring days.
        /// </summary>
        /// <value>The notification expiring days.</value>
        public int NotificationExpiringDays
        {
            get
            {
                return OptionManager.Options.NotificationExpiringDays;
            }
        }
        /// <summary>
        /// Gets or sets the notification expiring passport days.
        /// </summary>
        /// <value>The notification expiring passport days.</value>
        public int NotificationExpiringPassportDays
        {
            get
            {
                return OptionManager.Options.NotificationExpiringPassportDays;
            }
            set
            {
                // This only assigns; saving is left to SaveOptions.
                OptionManager.Options.NotificationExpiringPassportDays = value;
            }
        }
        /// <summary>
        /// Gets or sets the notification expiring software renewal days.
        /// </summary>
        /// <value>The notification expiring software renewal days.</value>
        public int NotificationExpiringSoftwareRenewalDays
        {
            get
            {
                return OptionManager.Options.NotificationExpiringSoftwareRenewalDays;
            }
            set
            {
                // This only assigns; saving is left to SaveOptions.
                OptionManager.Options.NotificationExpiringSoftwareRenewalDays = value;
            }
        }
        /// <summary>
        /// Gets the notification expiring warranty days.
        /// </summary>
        /// <value>The notification expiring warranty days.</value>
        public int NotificationExpiringWarrantyDays
        {
            get
            {
                return OptionManager.Options.NotificationExpiringWarrantyDays;
            }
        }
        /// <summary>
        /// Gets the offline security.
        /// </summary>
        /// <value>The offline security.</value>
        public OfflineSecurity OfflineSecurity
        {
            get
            {
                return OptionManager.Options.OfflineSecurity;
            }
        }
        /// <summary>
        /// Gets the option extension.
        /// </summary>
        /// <value>The option extension.</value>
        public OptionExtension OptionExtension
        {
            get
            {
                // This returns OptionManager.OptionExtension unwrapped. Its settings are separate
                // from Options and are saved through SaveOptionExtension.
                return OptionManager.OptionExtension;
            }
        }
        /// <summary>
        /// Gets the option.
        /// </summary>
        /// <value>The option.</value>
        public IOption Options
        {
            get
            {
                // This returns OptionManager.Options unwrapped, so callers can reach settings this
                // service does not expose one by one.
                return OptionManager.Options;
            }
        }
        /// <summary>
        /// Gets or sets the type ping method.
        /// </summary>
        /// <value>The type ping method.</value>
        public PingConnectionMethod PingConnectionMethod
        {
            get
            {
                return OptionManager.Options.PingConnectionMethod;
            }
            set
            {
                // This only assigns; saving is left to SaveOptions.
                OptionManager.Options.PingConnectionMethod = value;
            }
        }
        /// <summary>
        /// Gets or sets the ping timeout.
        /// </summary>
        /// <value>The ping timeout.</value>
        public int PingTimeout
        {
            get
            {
                return OptionManager.Options.PingTimeout;
            }
            set
            {
                // This only assigns; no range check happens here, so any int reaches the options
                // object.
                OptionManager.Options.PingTimeout = value;
            }
        }
        /// <summary>
        /// Gets the Screen Connect Version.
        /// </summary>
        /// <value>The ScreenConnect version.</value>
        public ScreenConnectVersion ScreenConnectVersion
        {
            get
            {
                return OptionManager.Options.ScreenConnectVersion;
            }
        }
        /// <summary>
        /// Gets the type select host by option.
        /// </summary>
        /// <value>The type select host by option.</value>
        public HostValue SelectHostByOption
        {
            get
            {
                // This is backed by SelectHostByOptionMac on the option extension, not by Options.
                // The getter and the setter use the same field.
                return OptionManager.OptionExtension.SelectHostByOptionMac;
            }
            set
            {
                // This assigns on the extension object, so SaveOptionExtension rather than
                // SaveOptions covers it.
                OptionManager.OptionExtension.SelectHostByOptionMac = value;
            }
        }
        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string ServiceName
        {
            get
            {
                // This is a constant, so renaming the class leaves it unchanged.
                return "OptionService";
            }
        }

        /// <summary>
        /// Determines whether the specified level is debug level.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>The is debug level.</returns>
        public bool IsDebugLevel(DebugLevel level)
        {
            // The level test lives on the options object; the level is passed through unchanged.
            return OptionManager.Options.IsDebugLevel(level);
        }
        /// <summary>
        /// Loads the user options.
        /// </summary>
        public void LoadOptions()
        {
            // This replaces what the manager holds. Later getter calls see the reloaded values,
            // because no getter caches.
            OptionManager.LoadOptions();
        }
        /// <summary>
        /// Saves the options.
        /// </summary>
        public void SaveOptions(bool forceSave = false)
        {
            // forceSave defaults to false and is passed through as given.
            OptionManager.SaveOptions(forceSave);
        }
        /// <summary>
        /// Saves the option extension.
        /// </summary>
        public void SaveOptionExtension()
        {
            // Options and the option extension are saved by two separate manager calls. Code that
            // changes both needs both SaveOptions and SaveOptionExtension.
            OptionManager.SaveOptionExtension();
        }
    }
}
