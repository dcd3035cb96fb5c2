/*
 * Builds the modal About dialog from its builder definition. All labels are filled once, in the
 * constructor, from registration, system and option data.
 */
using System;
using Gtk;
using Daldevel.RemoteDesktopManager.Kernel;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows
{
    public class AboutWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Image imgLogo = null;
        [Builder.Object] private readonly Label txtCompanyName = null;
        [Builder.Object] private readonly Label txtCopyright = null;
        [Builder.Object] private readonly Label txtEdition = null;
        [Builder.Object] private readonly Label txtRegistrationName = null;
        [Builder.Object] private readonly Label txtUpgradeExpiration = null;
        [Builder.Object] private readonly Label txtVersion = null;
        

        public AboutWindow() : this(BuilderHelper.CreateBuilder("Windows.AboutWindow"))
        {
        }

        /// <summary>
        /// Autoconnect must run first because the fields marked Builder.Object stay null until the
        /// builder fills them. Translate then runs on the connected widgets.
        /// </summary>
        private AboutWindow(Builder builder) : base(builder.GetObject("AboutWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The logo comes from an embedded icon resource and is scaled to 128 by 128 pixels
            // with bilinear filtering.
            var filePixbuf = Gdk.Pixbuf.LoadFromResource(ResourceHelper.GetFullResourceName("Resources.Images.icon.icns"));

            imgLogo.Pixbuf = filePixbuf.ScaleSimple(128, 128, Gdk.InterpType.Bilinear);
            txtCompanyName.Text = SystemService.AssemblyCompany;
            txtEdition.Text = RegistrationService.CurrentEditionLabel;
            txtCopyright.Text = string.Format(UIResources.lblCopyrightX, "2006-2020");
            // " Beta" is added after the formatted version only when the registration is a beta.
            txtVersion.Text = string.Format(UIResources.lblVersionX, SystemService.AssemblyVersion) + (RegistrationService.IsBeta ? " Beta" : String.Empty);

            // The upgrade line stays empty when there is no upgrade expiration date.
            var strUpgrade = String.Empty;
            if (RegistrationService.UpgradeExpiration.HasValue)
            { 
                strUpgrade = String.Format(UIResources.lblFreeUpgradeUntilX, RegistrationService.UpgradeExpiration.Value.ToLongDateString());
            }
            txtUpgradeExpiration.Text = strUpgrade;

            // Free editions show the free-edition label in place of the stored registration name.
            txtRegistrationName.Text = RegistrationService.IsFreeEdition ? UIResources.gbFreeEdition : OptionManager.Options.RegistrationName;
        }
    }
}
