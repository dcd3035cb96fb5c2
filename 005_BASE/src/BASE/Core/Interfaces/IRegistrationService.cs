/*
 * Reports and manages licensing state: edition flags, trial and subscription status, the serial,
 * expiration dates and labels, and remaining days. Commands cover buying, requesting a trial,
 * showing registration dialogs, and validating serials and the enterprise edition.
 * CheckRegistration returns a RegistrationError for the current state.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRegistrationService : IService
    {
        bool IsBeta { get; }
        bool IsEnterpriseEdition { get; }
        bool IsFreeEdition { get; set; }
        bool IsReady { get; }
        bool IsRegisteredFree { get; }
        bool IsRegisteredJump { get; }
        bool IsTrial { get; }
        bool IsTrialExpired { get; }
        string Serial { get; set; }
        bool SubscriptionExpired { get; }
        /// <summary>
        /// This date is nullable, as is the one from GetExpirationDateFromSerial, so callers must
        /// handle a missing date.
        /// </summary>
        DateTime? UpgradeExpiration { get; }
        int TrialRemainingDays { get; }
        string CurrentEditionLabel { get; }
        string EnterpriseLabel { get; }
        int FreeRegistrationDaysLeft { get; }

        void Buy();
        bool CanUpdate();
        RegistrationError CheckRegistration();
        string GetEditionLabel(ApplicationEdition edition);
        DateTime? GetExpirationDateFromSerial(string registrationSerial);
        string GetExpirationLabel();
        string GetExpirationLabel(DateTime? date, bool isSubscription);
        string GetTrialRemainingDaysLabel();
        bool IsSiteOrBetter(string serial);
        bool IsValidLicense(string serial);
        void RequestTrial();
        void ShowFreeUpgradePeriodOver();
        /// <summary>
        /// closeOnCancel must be passed; focusJump defaults to false.
        /// </summary>
        bool ShowRegisterEnterprise(bool closeOnCancel, bool focusJump = false);
        bool ShowRegisterFree();
        bool ValidateEnterprise();
    }
}
