using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Client.Windows;
using Daldevel.Licensing;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Resources;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The licence state of the program: the serial of the options, the edition it gives, the trial and the free
    /// registration period, and the registration windows. A serial only counts once the licensing library verifies
    /// it; without the vendor's key none verifies, so the program stays an unregistered free edition and the checks
    /// that need a licence refuse.
    /// </summary>
    public static class RegistrationManager
    {
        private const int FreeRegistrationPeriodDays = 30;
        private const string TrialRegistrationName = "TRIAL";

        private static bool? isFreeEdition;

        public static string CurrentEditionLabel => IsEnterpriseEdition ? EnterpriseLabel : BusinessResources.ApplicationEdition_Free;

        public static string EnterpriseLabel => BusinessResources.ApplicationEdition_Enterprise;

        /// <summary>The days left in the free period before the free edition must be registered (0 once over).</summary>
        public static int FreeRegistrationDaysLeft
        {
            get
            {
                int used = (int)(DateTime.Now.Date - FirstUseDate.Date).TotalDays;
                return Math.Max(0, FreeRegistrationPeriodDays - used);
            }
        }

        public static bool IsBeta
        {
            get
            {
                var version = typeof(RegistrationManager).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                return version != null && version.IndexOf("beta", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        public static bool IsEnterpriseEdition => !IsFreeEdition && IsValidLicense(Serial);

        /// <summary>True while the program runs as the free edition: unless set, whenever it holds no verified licence.</summary>
        public static bool IsFreeEdition
        {
            get => isFreeEdition ?? !IsValidLicense(Serial);
            set => isFreeEdition = value;
        }

        /// <summary>True when the licence state lets the program be used: a licence, or a free edition still in its free period.</summary>
        public static bool IsReady => IsEnterpriseEdition || IsRegisteredFree || (IsFreeEdition && FreeRegistrationDaysLeft > 0);

        public static bool IsRegisteredEnterprise => IsEnterpriseEdition && !IsTrial;

        /// <summary>True when the free edition holds a verified free registration serial.</summary>
        public static bool IsRegisteredFree => IsFreeEdition && IsValidLicense(Serial);

        public static bool IsRegisteredJump => IsRegisteredEnterprise;

        public static bool IsTrial => IsTrialName && IsTrialLicense(Serial);

        /// <summary>True when the options hold a trial registration whose serial no longer counts.</summary>
        public static bool IsTrialExpired => IsTrialName && !IsTrial;

        /// <summary>The data source the licence was taken from, when registered from one.</summary>
        public static Guid LicenseDatasourceID { get; set; }

        public static string Serial
        {
            get => OptionManager.Options.RegistrationSerial ?? string.Empty;
            set => OptionManager.Options.RegistrationSerial = value ?? string.Empty;
        }

        public static bool SubscriptionExpired
        {
            get
            {
                DateTime? expiration = GetExpirationDateFromSerial(Serial, true);
                return IsEnterpriseEdition && expiration.HasValue && expiration.Value < DateTime.Now;
            }
        }

        public static int TrialRemainingDays
        {
            get
            {
                if (!IsTrial)
                {
                    return 0;
                }

                DateTime? expiration = GetExpirationDateFromSerial(Serial, true);
                return expiration.HasValue ? Math.Max(0, (int)Math.Ceiling((expiration.Value - DateTime.Now).TotalDays)) : 0;
            }
        }

        public static DateTime? UpgradeExpiration => GetExpirationDateFromSerial(Serial);

        private static DateTime FirstUseDate
        {
            get
            {
                string marker = Path.Combine(FileManager.LocalApplicationDirectory, "FirstUse");
                try
                {
                    if (!File.Exists(marker))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(marker));
                        File.WriteAllText(marker, DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
                    }

                    return DateTime.Parse(File.ReadAllText(marker).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                catch (Exception ex) when (ex is IOException || ex is FormatException || ex is UnauthorizedAccessException)
                {
                    return DateTime.Now;
                }
            }
        }

        private static bool IsTrialName => string.Equals(OptionManager.Options.RegistrationName, TrialRegistrationName, StringComparison.Ordinal);

        /// <summary>Opens the vendor's page where licences are bought.</summary>
        public static void Buy()
        {
            TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteFeatures, TrackingManager.CampaignRegistration);
        }

        /// <summary>True when the program shows the licences of the data source: for its administrators, when the data source keeps licences.</summary>
        public static bool CanShowLicenses()
        {
            return SecurityManager.IsAdministrator && ConnectionService.DataSource?.Security?.IsLicensesSupported == true;
        }

        /// <summary>True when the licence lets the program update itself (not a lapsed subscription).</summary>
        public static bool CanUpdate()
        {
            return !SubscriptionExpired;
        }

        /// <summary>What keeps the program from running as registered, asking the user to register when showUI is set.</summary>
        public static RegistrationError CheckRegistration(bool showUI)
        {
            if (!IsReady && showUI)
            {
                if (IsFreeEdition)
                {
                    ShowRegisterFree();
                }
                else
                {
                    ShowRegisterEnterprise(false);
                }
            }

            return IsReady ? RegistrationError.None : RegistrationError.InvalidSerial;
        }

        public static string GetEditionLabel(ApplicationEdition edition)
        {
            return ResourceLookup.GetString("ApplicationEdition_" + edition) ?? edition.ToString();
        }

        /// <summary>When the serial's licence (or, with includeSubscription, its subscription) ends; null when it cannot be read.</summary>
        public static DateTime? GetExpirationDateFromSerial(string serial, bool includeSubscription = false)
        {
            if (string.IsNullOrWhiteSpace(serial))
            {
                return null;
            }

            DateTime? expiration = ProductLicense.Decode(serial)?.ExpirationDate;
            if (includeSubscription)
            {
                LicoriceLicense subscription = LicoriceLicense.Create(serial);
                if (subscription != null && (!expiration.HasValue || subscription.ExpirationDate > expiration.Value))
                {
                    expiration = subscription.ExpirationDate;
                }
            }

            return expiration;
        }

        public static string GetExpirationLabel()
        {
            return GetExpirationLabel(GetExpirationDateFromSerial(Serial, true), LicoriceLicense.Create(Serial) != null);
        }

        public static string GetExpirationLabel(DateTime? date, bool isSubscription)
        {
            if (!date.HasValue)
            {
                return string.Empty;
            }

            string text = date.Value.ToShortDateString();
            return isSubscription ? string.Format(MsgResources.SubscriptionExpiresOnX, text) : string.Format(MsgResources.UpgradesExpireOnX, text);
        }

        public static string GetLicenseWarningMessage(LicenseWarningType warning)
        {
            switch (warning)
            {
                case LicenseWarningType.Error:
                case LicenseWarningType.Expired:
                    return MsgResources.YourLicenseHasExpired;
                case LicenseWarningType.Invalid:
                case LicenseWarningType.Expiring:
                    return MsgResources.YourLicenseExpiresSoon;
                default:
                    return MsgResources.TheSerialNumberIsNotValid;
            }
        }

        /// <summary>The licence the serial stands for; null when it cannot be verified.</summary>
        public static ProductLicense GetProductLicense(string serial)
        {
            return ProductLicense.Decode(serial);
        }

        public static string GetTrialRemainingDaysLabel()
        {
            if (!IsTrialName)
            {
                return string.Empty;
            }

            return IsTrialExpired ? MsgResources.TrialIsExpired : string.Format(MsgResources.XDaysRemainingInTheTrial, TrialRemainingDays);
        }

        /// <summary>True when the serial cannot be used: unverifiable, or its licence has ended.</summary>
        public static bool IsExpired(string serial)
        {
            if (!IsValidLicense(serial))
            {
                return true;
            }

            DateTime? expiration = GetExpirationDateFromSerial(serial, true);
            return expiration.HasValue && expiration.Value < DateTime.Now;
        }

        public static bool IsSiteOrBetter(string serial)
        {
            ProductLicense license = GetProductLicense(serial);
            return license != null && license.Type >= ProductLicense.ProductTypes.Site;
        }

        public static bool IsTrialLicense(string serial)
        {
            return License.IsTrial(serial, ApplicationManager.Descriptor.LicenseProductName, ApplicationManager.Descriptor.LicenseProductVersion);
        }

        /// <summary>True when the licensing library verifies the serial as a licence of this product.</summary>
        public static bool IsValidLicense(string serial)
        {
            if (string.IsNullOrWhiteSpace(serial) || License.IsInvalid(serial))
            {
                return false;
            }

            ProductLicense license = GetProductLicense(serial);
            return license != null && license.Product == ProductLicense.ProductNames.RemoteDesktopManager;
        }

        /// <summary>Sends the user to the vendor's page where trials are requested.</summary>
        public static void RequestTrial()
        {
            TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteFeatures, TrackingManager.CampaignRegistration);
        }

        /// <summary>Takes the serial as the program's licence; with force, even when it gives less than the current one.</summary>
        public static RegistrationError SetSerial(string serial, bool force)
        {
            if (!IsValidLicense(serial))
            {
                return RegistrationError.InvalidSerial;
            }

            if (!force)
            {
                DateTime? current = GetExpirationDateFromSerial(Serial, true);
                DateTime? candidate = GetExpirationDateFromSerial(serial, true);
                if (IsValidLicense(Serial) && current.HasValue && candidate.HasValue && candidate.Value < current.Value)
                {
                    return RegistrationError.DowngradeSerial;
                }
            }

            Serial = serial;
            OptionManager.SaveOptions(true);
            return RegistrationError.None;
        }

        public static void ShowFeatureNotSupported(string message)
        {
            UIManager.ShowFeatureNotSupported(message);
        }

        public static void ShowFreeUpgradePeriodOver()
        {
            if (OptionManager.Options.DontShowFreeUpgradePeriodOver)
            {
                return;
            }

            UIManager.ShowWarningMessage(MsgResources.YouNeedToRegister);
        }

        /// <summary>Shows the licence window; true when the user registered a licence there.</summary>
        public static bool ShowRegisterEnterprise(bool closeOnCancel)
        {
            var window = new RegistrationOptionWindow();
            try
            {
                bool accepted = window.Run() == (int)ResponseType.Ok;
                if (accepted && window.HasChanged)
                {
                    OptionManager.SaveOptions(true);
                }

                if (!accepted && closeOnCancel && !IsReady)
                {
                    ActionManager.QuitApplication();
                }

                return accepted && IsEnterpriseEdition;
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>Shows the free registration window; true once the free edition is registered.</summary>
        public static bool ShowRegisterFree()
        {
            var window = new RegistrationFreeOptionWindow();
            try
            {
                if (window.Run() == (int)ResponseType.Ok)
                {
                    OptionManager.SaveOptions(true);
                }

                return IsRegisteredFree;
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>Takes the serial the data source assigns to the current user; false when it has none that verifies.</summary>
        public static bool TrySetSerialFromUser(BaseConnectionDataSource dataSource)
        {
            string serial = dataSource?.GetDataSourceSettings()?.Serial;
            if (string.IsNullOrEmpty(serial) || SetSerial(serial, true) != RegistrationError.None)
            {
                return false;
            }

            LicenseDatasourceID = dataSource.ID;
            return true;
        }

        /// <summary>True when the program runs as the enterprise edition, asking for a licence first when it does not.</summary>
        public static bool ValidateEnterprise()
        {
            return IsEnterpriseEdition || ShowRegisterEnterprise(false);
        }
    }
}
