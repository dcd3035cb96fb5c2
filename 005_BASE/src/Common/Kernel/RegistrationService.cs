/*
 * Reports licence and edition state from the registered IRegistrationService: edition and trial
 * flags, the serial, upgrade expiry, trial days left and edition labels, plus two checks. Only
 * IsFreeEdition and Serial can be set, and both writes go straight to the implementation.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;
    using System;

    // Static access to the registered IRegistrationService (see ServiceContainer).
    public static class RegistrationService
    {
        public static IRegistrationService Instance => ServiceContainer.Resolve<IRegistrationService>();

        public static bool IsBeta
        {
            get => Instance.IsBeta;
        }

        public static bool IsEnterpriseEdition
        {
            get => Instance.IsEnterpriseEdition;
        }

        /// <summary>
        /// The setter resolves the service anew, so the value lands on whichever implementation is
        /// registered at that moment.
        /// </summary>
        public static bool IsFreeEdition
        {
            get => Instance.IsFreeEdition;
            set => Instance.IsFreeEdition = value;
        }

        public static bool IsReady
        {
            get => Instance.IsReady;
        }

        public static bool IsTrial
        {
            get => Instance.IsTrial;
        }

        public static string Serial
        {
            get => Instance.Serial;
            set => Instance.Serial = value;
        }

        /// <summary>
        /// Nullable. A null from the implementation is passed through unchanged.
        /// </summary>
        public static DateTime? UpgradeExpiration
        {
            get => Instance.UpgradeExpiration;
        }

        public static int TrialRemainingDays
        {
            get => Instance.TrialRemainingDays;
        }

        public static string CurrentEditionLabel
        {
            get => Instance.CurrentEditionLabel;
        }

        public static string EnterpriseLabel
        {
            get => Instance.EnterpriseLabel;
        }

        /// <summary>
        /// Takes a serial argument instead of reading Serial, so any serial string can be tested.
        /// </summary>
        public static bool IsSiteOrBetter(string serial) => Instance.IsSiteOrBetter(serial);

        public static bool ValidateEnterprise() => Instance.ValidateEnterprise();
    }
}
