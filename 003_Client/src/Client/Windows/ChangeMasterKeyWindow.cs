/*
 * Dialog for choosing a new master key from two entries. Each edit to the first entry reruns the
 * strength rating and the match check, while edits to the second rerun only the match check, which
 * enables Save only when both texts are equal. Save copies the first entry into MasterKey and
 * responds Ok; "no master key" responds Reject and hides; Cancel responds Cancel and hides. The
 * strength entry maps a score to a translated text and a style class named after the level.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gdk;
using Gtk;
using Client.Windows.Smart;

namespace Client.Windows
{
    public class ChangeMasterKeyWindow : BaseModalDialog
    {
        #region Private

        [Builder.Object] private readonly Image imgShowPassword;
        [Builder.Object] private readonly Image imgShowPasswordGen;
        [Builder.Object] private readonly Image imgShowReEnteredPassword;
        [Builder.Object] private readonly Button btnShowPassword;
        [Builder.Object] private readonly Button btnShowPasswordGen;
        [Builder.Object] private readonly Button btnShowReEnteredPassword;
        [Builder.Object] private readonly Button btnSave;
        [Builder.Object] private readonly Entry txtMasterKey;
        [Builder.Object] private readonly Entry txtReEnteredMasterKey;
        [Builder.Object] private readonly Entry txtPasswordStrength;

        #endregion

        #region Constructor

        public ChangeMasterKeyWindow()
            : this(BuilderHelper.CreateBuilder("Windows." + nameof(ChangeMasterKeyWindow)))
        {
            // Both show buttons start with the view icon; the toggles switch each one to the lock
            // icon while its entry shows plain text.
            imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
            imgShowPasswordGen.Pixbuf = ImageResources.RibbonPasswordGeneratorSmall;
            imgShowReEnteredPassword.Pixbuf = ImageResources.RibbonViewSmall;
        }

        private ChangeMasterKeyWindow(Builder builder) : base(builder.GetObject("ChangeMasterKeyWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        #endregion

        #region Properties

        public string MasterKey { get; set; }

        #endregion

        #region Events

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            string password = UIManager.ShowPasswordGenerator(true, null);
            // A null or empty result from the generator keeps the current text.
            txtMasterKey.Text = !string.IsNullOrEmpty(password) ? password : txtMasterKey.Text;
        }

        private void TogglePasswordVisibility(object sender, EventArgs args)
        {
            // Visibility true means the entry shows its text in the clear; this flips it and sets
            // the icon for the new state.
            if (txtMasterKey.Visibility)
            {
                imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
                txtMasterKey.Visibility = false;
            }
            else
            {
                imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
                txtMasterKey.Visibility = true;
            }
        }

        private void ToggleReEnteredPasswordVisibility(object sender, EventArgs args)
        {
            if (txtReEnteredMasterKey.Visibility)
            {
                imgShowReEnteredPassword.Pixbuf = ImageResources.RibbonViewSmall;
                txtReEnteredMasterKey.Visibility = false;
            }
            else
            {
                imgShowReEnteredPassword.Pixbuf = ImageResources.RibbonLockSmall;
                txtReEnteredMasterKey.Visibility = true;
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnNoMasterKeyClicked(object sender, EventArgs args)
        {
            Respond(ResponseType.Reject);
            Hide();
        }

        private void OnMasterKeyChanged(object sender, EventArgs args)
        {
            SetPasswordStrength(txtMasterKey.Text);
            // Rerunning the match check here keeps Save in step when only the first entry changes,
            // e.g. typing "ab" after both held "a" disables Save.
            OnReEnteredPasswordChanged(sender, args);
        }

        private void OnReEnteredPasswordChanged(object sender, EventArgs args)
        {
            // Two empty entries compare equal, so clearing both re-enables Save.
            if (txtMasterKey.Text == txtReEnteredMasterKey.Text)
            {
                btnSave.Sensitive = true;
            }
            else
            {
                btnSave.Sensitive = false;
            }
        }

        private void OnBtnSaveClicked(object sender, EventArgs args)
        {
            // MasterKey is set before Respond so it already holds the value when the caller's Run
            // returns; unlike Cancel, this handler does not hide the dialog.
            MasterKey = txtMasterKey.Text;
            Respond(ResponseType.Ok);
        }

        /// <summary>
        /// Linear exact-match search of the list from PasswordQualityHelper, returning true at the
        /// first equal entry.
        /// </summary>
        private bool IsForbiddenPassword(string password)
        {
            string[] forbiddenPasswords = PasswordQualityHelper.GetForbiddenPasswords();

            foreach (string forbiddenPassword in forbiddenPasswords)
            {
                if (password == forbiddenPassword)
                {
                    return true;
                }
            }

            return false;
        }

        private void SetPasswordStrength(string password)
        {
            // -1 means nothing to show; it stays when the password is empty or when the configured
            // method matches none of the listed cases.
            int strength = -1;

            // The list check runs first, so a listed password is rated forbidden without
            // consulting any estimator.
            if (IsForbiddenPassword(password))
            {
                strength = 2;
            }
            else if (!string.IsNullOrEmpty(password))
            {
                switch (DataSourceManager.DataSourceSettings.PasswordStrengthMethod)
                {
                    case PasswordStrengthCalculator.GoogleMethod:
                        strength = PasswordQualityHelper.EstimatePasswordWithGoogleMethod(password);
                        break;
                    case PasswordStrengthCalculator.ZxcvbnMethod:
                    // AutoDetect uses the same estimator as ZxcvbnMethod.
                    case PasswordStrengthCalculator.AutoDetect:
                        strength = PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(password);
                        break;
                }
            }

            // Clearing the style classes first leaves at most one level class on the entry after
            // each call.
            txtPasswordStrength.StyleContext.ClearClasses();

            if (strength == -1)
            {
                txtPasswordStrength.Text = string.Empty;
            }
            else if (strength == 2)
            {
                // A score of 2 lands here whether it came from the forbidden list or from an
                // estimator.
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull(
                    "PasswordQualityEstimator_Forbidden",
                    LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordForbidden");
            }
            else if (strength == 1)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull(
                    "PasswordQualityEstimator_PopularPassword",
                    LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordPopular");
            }
            else if (strength <= 10)
            {
                // Bounds are tested in order, so each branch covers the span above the previous
                // one: 0, 3 to 10 and any value below -1 are very weak, 11 to 30 weak, 31 to 50
                // good, 51 to 70 strong, 71 to 99 very strong. E.g. 45 fails <= 30 and passes <=
                // 50, giving Good.
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull(
                    "PasswordQualityEstimator_VeryWeak",
                    LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordVeryWeak");
            }
            else if (strength <= 30)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull(
                    "PasswordQualityEstimator_Weak",
                    LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordWeak");
            }
            else if (strength <= 50)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull(
                    "PasswordQualityEstimator_Good",
                    LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordGood");
            }
            else if (strength <= 70)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull(
                    "PasswordQualityEstimator_Strong",
                    LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordStrong");
            }
            else if (strength < 100)
            {
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull(
                    "PasswordQualityEstimator_VeryStrong",
                    LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordVeryStrong");
            }
            else if (strength == 100)
            {
                // Only exactly 100 is Perfect; a score above 100 matches no branch, so the classes
                // are cleared but the previous text stays.
                txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull(
                    "PasswordQualityEstimator_Perfect",
                    LocalizationManager.UICulture);
                txtPasswordStrength.StyleContext.AddClass("passwordPerfect");
            }
        }

        #endregion
    }
}
