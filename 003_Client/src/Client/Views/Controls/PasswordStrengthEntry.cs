/*
 * Shows a strength rating for a password on a disabled, centered entry, as localized text plus a
 * CSS class. When built with a password entry, each change to that entry recomputes the rating.
 * SetPasswordStrength first checks the forbidden-password list. It then scores the password with
 * the method chosen in the data source settings and maps the result to one of eight labels or to
 * empty text.
 */
using System;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Managers;

using Gtk;
using Client.Windows.Smart;

namespace Client.Views.Controls
{
    public class PasswordStrengthEntry : Entry
    {
        public PasswordStrengthEntry(IntPtr raw, Entry passwordEntry) : this(raw)
        {
            // Every keystroke in the linked entry reruns the whole rating.
            passwordEntry.Changed += (sender, args) => this.SetPasswordStrength(passwordEntry.Text);
        }

        public PasswordStrengthEntry(IntPtr raw) : base(raw)
        {
            // Disabled so the rating text can't be edited by the user.
            this.Sensitive = false;
            this.Alignment = 0.5f;
        }

        public void SetPasswordStrength(string? password)
        {
            // -1 means no rating. It stays when the password is null or empty, or when the
            // configured method matches neither named arm of the switch below.
            int? estimationResult = -1;

            // A forbidden match is reported as code 2 and skips scoring entirely.
            if (this.IsForbiddenPassword(password))
                estimationResult = 2;
            else
            {
                if (!String.IsNullOrEmpty(password))
                {
                    // Default and Zxcvbn share one estimator, and GooglePasswordValidator uses
                    // another.
                    estimationResult = DataSourceManager.DataSourceSettings.PasswordStrengthMethod switch
                    {
                        PasswordStrengthCalculator.GooglePasswordValidator => PasswordQualityHelper.EstimatePasswordWithGoogleMethod(password),
                        PasswordStrengthCalculator.Default or PasswordStrengthCalculator.Zxcvbn => PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(password),
                        _ => estimationResult,
                    };
                }
            }

            // Clearing the classes first leaves at most one rating class on the entry at a time.
            this.StyleContext.ClearClasses();

            // Codes 2 and 1 are tested before the ranges, so they mean forbidden and popular
            // rather than very weak. Other scores fall into bands: 0 gives Very weak, 25 Weak, 50
            // Good, 70 Strong, 99 Very strong, and exactly 100 Perfect.
            if (estimationResult == -1)
                this.Text = String.Empty;
            else if (estimationResult == 2)
            {
                this.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Forbidden", LocalizationManager.UICulture);
                this.StyleContext.AddClass("passwordForbidden");
            }
            else if (estimationResult == 1)
            {
                this.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_PopularPassword", LocalizationManager.UICulture);
                this.StyleContext.AddClass("passwordPopular");
            }
            else if (estimationResult <= 10)
            {
                this.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryWeak", LocalizationManager.UICulture);
                this.StyleContext.AddClass("passwordVeryWeak");
            }
            else if (estimationResult <= 30)
            {
                this.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Weak", LocalizationManager.UICulture);
                this.StyleContext.AddClass("passwordWeak");
            }
            else if (estimationResult <= 50)
            {
                this.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Good", LocalizationManager.UICulture);
                this.StyleContext.AddClass("passwordGood");
            }
            else if (estimationResult <= 70)
            {
                this.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Strong", LocalizationManager.UICulture);
                this.StyleContext.AddClass("passwordStrong");
            }
            else if (estimationResult < 100)
            {
                this.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryStrong", LocalizationManager.UICulture);
                this.StyleContext.AddClass("passwordVeryStrong");
            }
            else if (estimationResult == 100)
            {
                this.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Perfect", LocalizationManager.UICulture);
                this.StyleContext.AddClass("passwordPerfect");
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison against each listed password; the list is requested on
        /// every check.
        /// </summary>
        private bool IsForbiddenPassword(string? password)
        {
            foreach (var passwordForbidden in PasswordQualityHelper.GetForbiddenPasswords())
            {
                if (password == passwordForbidden)
                    return true;
            }

            return false;
        }
    }
}
