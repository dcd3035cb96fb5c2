/*
 * Shows the current two-factor method and lets the user switch method or adjust the current one's
 * settings. A stack toggles between a landing view and a selection view; Close is disabled while
 * the selection view is shown. Configuration always runs on a clone of Info, which replaces Info
 * only when the factor's descriptor reports success, so a cancelled setup leaves Info as it was.
 * SetUIFactorInfo keeps the label, combo and settings button in step with Info.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows.TwoFactorAuthentication
{
    public class TwoFactorConfigurationWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Label lblFactor;
        [Builder.Object]
        private readonly Button butChange;
        [Builder.Object]
        private readonly Button butSettings;
        [Builder.Object]
        private readonly Button butClose;
        [Builder.Object]
        private readonly Stack stackFactor;
        [Builder.Object]
        private readonly Image imgTwoFactor;
        [Builder.Object]
        private readonly ComboBox cbFactor;
        [Builder.Object]
        private readonly TreeStore factorStore;

        public TwoFactorConfigurationWindow(BaseConnectionDataSource dataSource, TwoFactorInfo twoFactorInfo) : this(dataSource, twoFactorInfo, BuilderHelper.CreateBuilder("Windows.TwoFactorAuthentication.TwoFactorConfigurationWindow"))
        {
        }

        private TwoFactorConfigurationWindow(BaseConnectionDataSource dataSource, TwoFactorInfo twoFactorInfo, Builder builder) : base(builder.GetObject(nameof(TwoFactorConfigurationWindow)).Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgTwoFactor.Pixbuf = (Gdk.Pixbuf)ImageResources.RibbonSecurityProviderLarge;
            Info = twoFactorInfo;
            DataSource = dataSource;

            FillFactorComboBox();
            SetUIFactorInfo();
        }

        /// <summary>
        /// Only these types are offered in the combo, so Duo can be displayed for an existing Info
        /// but cannot be chosen.
        /// </summary>
        private static readonly TwoFactorAuthenticationType[] INCLUDED_FACTORS =
        {
            TwoFactorAuthenticationType.NONE,
            TwoFactorAuthenticationType.GoogleAuthenticator,
            TwoFactorAuthenticationType.Yubikey
        };

        /// <summary>
        /// Replaced, never changed in place, after a successful Configure; the caller reads it once
        /// the dialog closes.
        /// </summary>
        public TwoFactorInfo Info { get; private set; }
        private string UserName { get; set; }

        private BaseConnectionDataSource DataSource { get; }

        private void SetUIFactorInfo()
        {
            switch (Info.AuthenticationType)
            {
                case TwoFactorAuthenticationType.GoogleAuthenticator:
                    // The translated name is both the label text and the combo's active id, so a
                    // row is selected only if its id matches that name.
                    lblFactor.Text = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_GoogleAuthenticator", LocalizationManager.UICulture);
                    cbFactor.ActiveId = lblFactor.Text;
                    butSettings.Visible = true;
                    butSettings.Sensitive = true;
                    break;
                case TwoFactorAuthenticationType.Yubikey:
                    lblFactor.Text = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Yubikey", LocalizationManager.UICulture);
                    cbFactor.ActiveId = lblFactor.Text;
                    butSettings.Visible = true;
                    butSettings.Sensitive = true;
                    break;
                // Duo shows the settings button but keeps it disabled and leaves the combo
                // selection unchanged.
                case TwoFactorAuthenticationType.Duo:
                    lblFactor.Text = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_Duo", LocalizationManager.UICulture);
                    butSettings.Visible = true;
                    butSettings.Sensitive = false;
                    break;
                default:
                    lblFactor.Text = LocalizationManager.Source.GetTranslationWithNull("LastPassTwoFactorAuthenticationType_None", LocalizationManager.UICulture);
                    cbFactor.ActiveId = lblFactor.Text;
                    // With no factor there is nothing to configure, so the settings button is
                    // hidden.
                    butSettings.Visible = false;
                    butSettings.Sensitive = true;
                    break;
            }
        }

        /// <summary>
        /// Each row holds the localized name in column 0 and the enum type in column 1, which
        /// OnApply reads back. This must run before SetUIFactorInfo so the rows exist when ActiveId
        /// is set; row 0 is the fallback selection.
        /// </summary>
        private void FillFactorComboBox()
        {
            EnumHelper.EachLocalizedValuesFromList(INCLUDED_FACTORS, (type, name) =>
            {
                factorStore.AppendValues(name, type);
            });

            cbFactor.Active = 0;
        }

        private void ChangeStack()
        {
            // Any view other than "landingView" switches back to it, so each call flips between
            // the two views.
            if (stackFactor.VisibleChildName == "landingView")
            {
                stackFactor.SetVisibleChildFull("twoFactorSelectView", StackTransitionType.None);
                butClose.Sensitive = false;
            }
            else
            {
                stackFactor.SetVisibleChildFull("landingView", StackTransitionType.None);
                butClose.Sensitive = true;
            }
        }

        private void OnClose(object sender, EventArgs args)
        {
            Respond(ResponseType.Close);
            Hide();
        }

        private void OnChange(object sender, EventArgs args)
        {
            // Resetting the UI first makes the combo show the current factor each time the
            // selection view opens.
            SetUIFactorInfo();
            ChangeStack();
        }

        private void OnSettings(object sender, EventArgs args)
        {
            var info = Info.Clone();
            // Reconfigures the current factor through its descriptor with a clone, so a failed or
            // cancelled setup discards the changes.
            if (TwoFactorService.Find(info.AuthenticationType).Configure(info, SecurityManager.DefaultManager, Guid.Empty))
            {
                Info = info;
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            ChangeStack();
        }

        private void OnApply(object sender, EventArgs args)
        {
            var info = Info.Clone();
            // With no active row, nothing happens and the selection view stays open.
            if (!cbFactor.GetActiveIter(out var value))
                return;
            var type = (TwoFactorAuthenticationType)cbFactor.Model.GetValue(value, 1);
            var descriptor = TwoFactorService.Find(type);
            if (descriptor is GoogleAuthenticatorTwoFactorDescriptor)
            {
                // A Google Authenticator account is named after the data source when it has a
                // non-blank name. Otherwise UserName is used when set, and failing both, the clone
                // keeps its existing AccountName.
                var dataSourceName = DataSource?.Name;
                if (!string.IsNullOrWhiteSpace(dataSourceName))
                {
                    info.AccountName = dataSourceName;
                }
                else
                {
                    if (!string.IsNullOrEmpty(UserName))
                    {
                        info.AccountName = UserName;
                    }
                }
            }
            if (descriptor.Configure(info, SecurityManager.DefaultManager, Guid.Empty))
            {
                Info = info;
                SetUIFactorInfo();
                ChangeStack();
            }
            else
            {
                // On failure the original Info is kept and the view returns to the landing screen
                // without refreshing the UI.
                OnCancel(sender, args);
            }
        }
    }
}
