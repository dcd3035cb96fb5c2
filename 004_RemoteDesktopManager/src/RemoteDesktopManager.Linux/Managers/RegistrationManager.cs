using System;
using System.Diagnostics;
using Daldevel.Licensing;
using Daldevel.RemoteDesktopManager.Business.Licenses;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The registration windows, given by the user interface (the core shows no window itself).</summary>
    public interface IRegistrationDialogs
    {
        /// <summary>Shows the registration of the Enterprise edition; true when the user registered.</summary>
        bool ShowRegisterEnterprise(bool closeOnCancel);

        /// <summary>Shows the registration of the Free edition; true when the user registered.</summary>
        bool ShowRegisterFree();
    }

    /// <summary>
    /// The licence state. The edition is that of the program (a Free build has "Free" in its executable name). The
    /// Enterprise edition runs as a trial counted from the first start until a serial is registered; a serial is valid
    /// only once the licence server confirms it, and the licence server stand-in confirms none. The Free edition must be
    /// registered within <see cref="FreeRegistrationDays"/> days of the first start.
    /// </summary>
    public static class RegistrationManager
    {
        public const int TrialDays = 30;
        public const int FreeRegistrationDays = 30;

        private const string TrialName = "TRIAL";
        private const string PurchaseUrl = "https://vendor.example/remote-desktop-manager/buy";
        private const string TrialUrl = "https://vendor.example/remote-desktop-manager/trial";

        private static bool? isFreeEdition;
        private static bool isReady;

        public static string CurrentEditionLabel => GetEditionLabel(IsFreeEdition ? ApplicationEdition.Free : ApplicationEdition.Enterprise) + (IsTrial ? " (trial)" : string.Empty);

        public static string EnterpriseLabel => GetEditionLabel(ApplicationEdition.Enterprise);

        /// <summary>Days left to register the Free edition.</summary>
        public static int FreeRegistrationDaysLeft => Math.Max(0, FreeRegistrationDays - DaysSinceFirstStart);

        /// <summary>A pre-release build (a revision number in the version).</summary>
        public static bool IsBeta
        {
            get
            {
                Version version;
                return Version.TryParse(ApplicationManager.Version, out version) && version.Revision > 0;
            }
        }

        /// <summary>The Enterprise features are available: a registered Enterprise licence, or a running trial.</summary>
        public static bool IsEnterpriseEdition => !IsFreeEdition && (IsRegisteredEnterprise || !IsTrialExpired);

        public static bool IsFreeEdition
        {
            get => isFreeEdition ?? (isFreeEdition = ApplicationManager.Descriptor.ExecutableName.IndexOf("Free", StringComparison.OrdinalIgnoreCase) >= 0).Value;
            set => isFreeEdition = value;
        }

        /// <summary>The registration state is known (the first start is recorded).</summary>
        public static bool IsReady
        {
            get
            {
                if (!isReady)
                {
                    CheckRegistration(false);
                }

                return isReady;
            }
        }

        public static bool IsRegisteredEnterprise => !IsFreeEdition && HasConfirmedSerial;

        public static bool IsRegisteredFree => IsFreeEdition && HasConfirmedSerial;

        /// <summary>Opening sessions through a jump host needs a registered Enterprise licence.</summary>
        public static bool IsRegisteredJump => IsRegisteredEnterprise;

        /// <summary>The Enterprise edition runs without a registered licence.</summary>
        public static bool IsTrial => !IsFreeEdition && !HasConfirmedSerial;

        public static bool IsTrialExpired => IsTrial && TrialRemainingDays <= 0;

        /// <summary>The data source whose licence registers the program (none: <see cref="Guid.Empty"/>).</summary>
        public static Guid LicenseDatasourceID { get; set; }

        public static string Serial
        {
            get => OptionManager.Options.RegistrationSerial ?? string.Empty;
            set => OptionManager.Options.RegistrationSerial = value ?? string.Empty;
        }

        /// <summary>A registered subscription ended (only a confirmed licence has an end).</summary>
        public static bool SubscriptionExpired
        {
            get
            {
                DateTime? expiration = GetExpirationDateFromSerial(Serial, true);
                return expiration.HasValue && expiration.Value.Date < DateTime.Today;
            }
        }

        public static int TrialRemainingDays => IsTrial ? Math.Max(0, TrialDays - DaysSinceFirstStart) : 0;

        /// <summary>The end of the free upgrades of the registered licence; none without a confirmed licence.</summary>
        public static DateTime? UpgradeExpiration => HasConfirmedSerial ? GetExpirationDateFromSerial(Serial, false) : null;

        private static int DaysSinceFirstStart
        {
            get
            {
                DateTime first = EnsureFirstStart();
                return Math.Max(0, (int)(DateTime.Today - first.Date).TotalDays);
            }
        }

        private static bool HasConfirmedSerial => License.IsConfirmed(Serial, ApplicationManager.Descriptor.LicenseProductName, ApplicationManager.Descriptor.LicenseProductVersion);

        public static void Buy()
        {
            OpenUrl(PurchaseUrl);
        }

        public static bool CanShowLicenses()
        {
            return !IsFreeEdition && LicenseDatasourceID != Guid.Empty;
        }

        public static bool CanUpdate()
        {
            DateTime? upgrade = UpgradeExpiration;
            return !upgrade.HasValue || upgrade.Value.Date >= DateTime.Today;
        }

        /// <summary>Reads the registration: records the first start, drops a serial the licence server does not confirm.</summary>
        public static RegistrationError CheckRegistration(bool showMessages)
        {
            EnsureFirstStart();
            isReady = true;

            if (!string.IsNullOrEmpty(Serial) && !HasConfirmedSerial && OptionManager.Options.RegistrationName != TrialName)
            {
                LogManager.LogInfo("Registration: the serial is not confirmed by the licence server.");
            }

            if (showMessages && IsTrialExpired)
            {
                UIService.ShowWarningMessage(MsgResources.TrialIsExpired);
            }

            return RegistrationError.None;
        }

        public static string GetEditionLabel(ApplicationEdition edition)
        {
            return edition == ApplicationEdition.Enterprise ? BusinessResources.ApplicationEdition_Enterprise : LocalizationManager.GetEnumText(edition);
        }

        /// <summary>The end date of a serial as the licence server tells it; unknown (null) when it does not confirm it.</summary>
        public static DateTime? GetExpirationDateFromSerial(string serial, bool isSubscription = true)
        {
            return null;
        }

        public static string GetExpirationLabel()
        {
            return GetExpirationLabel(GetExpirationDateFromSerial(Serial, true), true);
        }

        public static string GetExpirationLabel(DateTime? date, bool isSubscription)
        {
            if (!date.HasValue)
            {
                return IsTrial ? GetTrialRemainingDaysLabel() : string.Empty;
            }

            string what = isSubscription ? "Subscription" : "Free upgrades";
            return date.Value.Date < DateTime.Today
                ? string.Format("{0} expired on {1}", what, date.Value.ToLongDateString())
                : string.Format("{0} until {1}", what, date.Value.ToLongDateString());
        }

        public static string GetLicenseWarningMessage(LicenseWarningType warning)
        {
            switch (warning)
            {
                case LicenseWarningType.Expiring:
                    return "Your licence expires soon.";
                case LicenseWarningType.Expired:
                    return "Your licence has expired.";
                default:
                    return MsgResources.TheSerialNumberIsNotValid;
            }
        }

        /// <summary>What the serial grants, as the licence server describes it; null when it does not confirm it.</summary>
        public static ProductLicense GetProductLicense(string serial)
        {
            return null;
        }

        public static string GetTrialRemainingDaysLabel()
        {
            int days = TrialRemainingDays;
            if (!IsTrial)
            {
                return string.Empty;
            }

            return days <= 0 ? MsgResources.TrialIsExpired : string.Format(days == 1 ? "{0} day left in the trial" : "{0} days left in the trial", days);
        }

        public static bool IsExpired(string serial)
        {
            DateTime? expiration = GetExpirationDateFromSerial(serial, true);
            return !License.IsConfirmed(serial, null, null) || (expiration.HasValue && expiration.Value.Date < DateTime.Today);
        }

        /// <summary>A Site licence or better (only a confirmed licence can be).</summary>
        public static bool IsSiteOrBetter(string serial)
        {
            ProductLicense license = GetProductLicense(serial);
            return license != null && license.Type >= ProductLicense.ProductTypes.Site;
        }

        public static bool IsTrialLicense(string serial)
        {
            return License.IsTrial(serial, ApplicationManager.Descriptor.LicenseProductName, ApplicationManager.Descriptor.LicenseProductVersion);
        }

        public static bool IsValidLicense(string serial)
        {
            return License.IsConfirmed(serial, ApplicationManager.Descriptor.LicenseProductName, ApplicationManager.Descriptor.LicenseProductVersion);
        }

        /// <summary>Asks the licence server for a trial serial; the request is refused by its stand-in.</summary>
        public static void RequestTrial()
        {
            LicenseServerResponse response = LicenseServerClient.RequestTrial(OptionManager.Options.RegistrationName, OptionManager.Options.RegistrationEmail, ApplicationManager.Descriptor.LicenseProductName);
            if (!response.Accepted)
            {
                UIService.ShowWarningMessage(response.Message);
                return;
            }

            OpenUrl(TrialUrl);
        }

        /// <summary>Registers the serial when the licence server confirms it.</summary>
        public static RegistrationError SetSerial(string serial, bool force)
        {
            if (!force && !IsValidLicense(serial))
            {
                return RegistrationError.ReadOnlySerial;
            }

            if (!IsValidLicense(serial))
            {
                return RegistrationError.DowngradeSerial;
            }

            Serial = serial;
            return RegistrationError.None;
        }

        public static void ShowFeatureNotSupported(string message)
        {
            UIService.ShowWarningMessage(message);
        }

        public static void ShowFreeUpgradePeriodOver()
        {
            if (OptionManager.Options.DontShowFreeUpgradePeriodOver || CanUpdate())
            {
                return;
            }

            UIService.ShowWarningMessage(GetExpirationLabel(UpgradeExpiration, false));
            OptionManager.Options.DontShowFreeUpgradePeriodOver = true;
        }

        public static bool ShowRegisterEnterprise(bool closeOnCancel)
        {
            IRegistrationDialogs dialogs = ServiceContainer.TryResolve<IRegistrationDialogs>();
            return dialogs != null && dialogs.ShowRegisterEnterprise(closeOnCancel);
        }

        public static bool ShowRegisterFree()
        {
            IRegistrationDialogs dialogs = ServiceContainer.TryResolve<IRegistrationDialogs>();
            return dialogs != null && dialogs.ShowRegisterFree();
        }

        /// <summary>Registers the program with the licence a data source holds for the user, when the licence server issues it.</summary>
        public static bool TrySetSerialFromUser(Business.DataSources.BaseConnectionDataSource dataSource)
        {
            if (dataSource == null || !dataSource.Security.IsLicensesSupported)
            {
                return false;
            }

            LicenseServerResponse response = LicenseServerClient.IssueDataSourceLicense(dataSource.ID, ApplicationManager.Descriptor.LicenseProductName);
            if (!response.Accepted || !IsValidLicense(response.Serial))
            {
                LogManager.LogInfo(response.Message);
                return false;
            }

            Serial = response.Serial;
            LicenseDatasourceID = dataSource.ID;
            return true;
        }

        /// <summary>True when the Enterprise features are available; otherwise tells the user and offers to register.</summary>
        public static bool ValidateEnterprise()
        {
            if (IsEnterpriseEdition)
            {
                return true;
            }

            ShowFeatureNotSupported(string.Format(MsgResources.XDataSourceIsOnlyAvailableInTheYEdition, ApplicationManager.ApplicationName, EnterpriseLabel));
            return ShowRegisterEnterprise(false) && IsEnterpriseEdition;
        }

        private static DateTime EnsureFirstStart()
        {
            DateTime? first = OptionManager.Options.FirstStartDate;
            if (!first.HasValue || first.Value > DateTime.Now)
            {
                // A date in the future would lengthen the trial: the first start is then today.
                first = DateTime.Today;
                OptionManager.Options.FirstStartDate = first;
            }

            return first.Value;
        }

        private static void OpenUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo("xdg-open", url) { UseShellExecute = false });
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, false);
            }
        }
    }
}
