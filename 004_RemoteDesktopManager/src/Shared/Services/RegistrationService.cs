using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a Registration service.
    /// </summary>
    class RegistrationService : IRegistrationService
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating current edition.
        /// </summary>
        /// <value>The current edition.</value>
        public string CurrentEditionLabel
        {
            get
            {
                // The class has no access modifier, so it is internal to its assembly. All its
                // state is read from the static RegistrationManager.
                return RegistrationManager.CurrentEditionLabel;
            }
        }
        /// <summary>
        /// Gets the enterprise label.
        /// </summary>
        /// <value>The enterprise label.</value>
        public string EnterpriseLabel
        {
            get
            {
                return RegistrationManager.EnterpriseLabel;
            }
        }
        /// <summary>
        /// Gets the free registration days left.
        /// </summary>
        /// <value>The free registration days left.</value>
        public int FreeRegistrationDaysLeft
        {
            get
            {
                // The day count is read from the manager on each access and is not computed here.
                return RegistrationManager.FreeRegistrationDaysLeft;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is beta.
        /// </summary>
        /// <value><c>true</c> if this instance is beta; otherwise, <c>false</c>.</value>
        public bool IsBeta
        {
            get
            {
                return RegistrationManager.IsBeta;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is enterprise edition.
        /// </summary>
        /// <value><c>true</c> if this instance is enterprise edition; otherwise, <c>false</c>.</value>
        public bool IsEnterpriseEdition
        {
            get
            {
                return RegistrationManager.IsEnterpriseEdition;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is free edition.
        /// </summary>
        /// <value><c>true</c> if this instance is free edition; otherwise, <c>false</c>.</value>
        public bool IsFreeEdition
        {
            get
            {
                return RegistrationManager.IsFreeEdition;
            }
            // The setter writes straight to the static manager, so every reader of IsFreeEdition
            // sees the change.
            set
            {
                RegistrationManager.IsFreeEdition = value;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is ready.
        /// </summary>
        /// <value><c>true</c> if this instance is ready; otherwise, <c>false</c>.</value>
        public bool IsReady
        {
            get
            {
                return RegistrationManager.IsReady;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is registered free.
        /// </summary>
        /// <value><c>true</c> if this instance is registered free; otherwise, <c>false</c>.</value>
        public bool IsRegisteredFree
        {
            get
            {
                return RegistrationManager.IsRegisteredFree;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is registered jump.
        /// </summary>
        /// <value><c>true</c> if this instance is registered jump; otherwise, <c>false</c>.</value>
        public bool IsRegisteredJump
        {
            get
            {
                return RegistrationManager.IsRegisteredJump;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is trail.
        /// </summary>
        /// <value><c>true</c> if this instance is trail; otherwise, <c>false</c>.</value>
        public bool IsTrial
        {
            get
            {
                // IsTrial and IsTrialExpired are separate manager flags, and this class does not
                // derive one from the other.
                return RegistrationManager.IsTrial;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is trial expired.
        /// </summary>
        /// <value><c>true</c> if this instance is trial expired; otherwise, <c>false</c>.</value>
        public bool IsTrialExpired
        {
            get
            {
                return RegistrationManager.IsTrialExpired;
            }
        }
        /// <summary>
        /// Gets or sets the serial.
        /// </summary>
        /// <value>The serial.</value>
        public string Serial
        {
            get
            {
                return RegistrationManager.Serial;
            }
            // The serial is assigned on the manager as given, with no validation here.
            // IsValidLicense is a separate check callers can make first.
            set
            {
                RegistrationManager.Serial = value;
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
                return "RegistrationService";
            }
        }
        /// <summary>
        /// Gets a value indicating whether the subscription is expired.
        /// </summary>
        /// <value><c>true</c> if the subscription is expired; otherwise, <c>false</c>.</value>
        public bool SubscriptionExpired
        {
            get
            {
                // This is read from the manager and is not compared here against
                // UpgradeExpiration.
                return RegistrationManager.SubscriptionExpired;
            }
        }
        /// <summary>
        /// Gets the trial remaining days.
        /// </summary>
        /// <value>The trial remaining days.</value>
        public int TrialRemainingDays
        {
            get
            {
                return RegistrationManager.TrialRemainingDays;
            }
        }
        /// <summary>
        /// Gets the upgrade expiration.
        /// </summary>
        /// <value>The upgrade expiration.</value>
        public DateTime? UpgradeExpiration
        {
            get
            {
                // This is null when the manager has no expiration to report.
                return RegistrationManager.UpgradeExpiration;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Buys this instance.
        /// </summary>
        public void Buy()
        {
            RegistrationManager.Buy();
        }
        /// <summary>
        /// Determines whether this instance can update.
        /// </summary>
        /// <returns>TRUE if this instance can update.</returns>
        public bool CanUpdate()
        {
            // The decision is made entirely by the manager.
            return RegistrationManager.CanUpdate();
        }
        /// <summary>
        /// Checks the registration.
        /// </summary>
        /// <returns>The registration error.</returns>
        public RegistrationError CheckRegistration()
        {
            // This always passes true to the manager, so callers of this service cannot choose the
            // other value.
            return RegistrationManager.CheckRegistration(true);
        }
        /// <summary>
        /// Gets the name of the edition label.
        /// </summary>
        /// <param name="edition">The edition.</param>
        /// <returns>The edition label.</returns>
        public string GetEditionLabel(ApplicationEdition edition)
        {
            return RegistrationManager.GetEditionLabel(edition);
        }
        /// <summary>
        /// Gets the expiration date from serial.
        /// </summary>
        /// <param name="registrationSerial">The registration serial.</param>
        /// <returns>The expiration date from serial.</returns>
        public DateTime? GetExpirationDateFromSerial(string registrationSerial)
        {
            // This always passes true as the second argument, and the serial is forwarded
            // unchanged.
            return RegistrationManager.GetExpirationDateFromSerial(registrationSerial, true);
        }
        /// <summary>
        /// Gets the expiration label.
        /// </summary>
        /// <returns>The expiration label.</returns>
        public string GetExpirationLabel()
        {
           // This overload takes no arguments, so the manager picks the date and kind.
           return RegistrationManager.GetExpirationLabel();
        }
        /// <summary>
        /// Gets the expiration label.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="isSubscription">if set to <c>true</c> [is subscription].</param>
        /// <returns>The expiration label.</returns>
        public string GetExpirationLabel(DateTime? date, bool isSubscription)
        {
            // A null date is passed through as is, and the manager decides the label for it.
            return RegistrationManager.GetExpirationLabel(date, isSubscription);
        }
        /// <summary>
        /// Gets the trial remaining days label.
        /// </summary>
        /// <returns>The trial remaining days label.</returns>
        public string GetTrialRemainingDaysLabel()
        {
            return RegistrationManager.GetTrialRemainingDaysLabel();
        }
        /// <summary>
        /// Determines whether [is site or better] [the specified serial].
        /// </summary>
        /// <param name="serial">The serial.</param>
        /// <returns><c>true</c> if [is site or better] [the specified serial]; otherwise, <c>false</c>.</returns>
        public bool IsSiteOrBetter(string serial)
        {
            // The serial is passed as given and is checked by the manager, not against the current
            // Serial.
            return RegistrationManager.IsSiteOrBetter(serial);
        }
        /// <summary>
        /// Determines whether [is valid license] [the specified serial].
        /// </summary>
        /// <param name="serial">The serial.</param>
        /// <returns><c>true</c> if [is valid license] [the specified serial]; otherwise, <c>false</c>.</returns>
        public bool IsValidLicense(string serial)
        {
            // This is checked on the serial passed in, so a caller can test a serial before
            // assigning it to Serial.
            return RegistrationManager.IsValidLicense(serial);
        }
        /// <summary>
        /// Requests the trial.
        /// </summary>
        public void RequestTrial()
        {
            RegistrationManager.RequestTrial();
        }
        /// <summary>
        /// Shows the free upgrade period over.
        /// </summary>
        public void ShowFreeUpgradePeriodOver()
        {
            RegistrationManager.ShowFreeUpgradePeriodOver();
        }
        /// <summary>
        /// Shows the register enterprise.
        /// </summary>
        /// <param name="closeOnCancel">if set to <c>true</c> [close on cancel].</param>
        /// <param name="focusJump">if set to <c>true</c> [focus jump].</param>
        /// <returns>The valiidation state.</returns>
        public bool ShowRegisterEnterprise(bool closeOnCancel, bool focusJump = false)
        {
            return RegistrationManager.ShowRegisterEnterprise(closeOnCancel);
        }
        /// <summary>
        /// Shows the register free.
        /// </summary>
        /// <returns>The validation state.</returns>
        public bool ShowRegisterFree()
        {
            // The bool is the manager's validation result from the dialog.
            return RegistrationManager.ShowRegisterFree();
        }
        /// <summary>
        /// Validates the enterprise.
        /// </summary>
        /// <returns>The validation state.</returns>
        public bool ValidateEnterprise()
        {
            // The result is the manager's validation state.
            return RegistrationManager.ValidateEnterprise();
        }
        #endregion
    }
}
