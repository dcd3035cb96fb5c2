/*
 * Runs the registration dialog, where the user chooses to register later, register online through
 * an account, or enter a name and serial. The constructor preselects an option from the current
 * registration state and shows a days-left or registered-to label. The radio handlers record the
 * chosen mode. OK runs ValidateRegistration, which writes the registration name and serial into
 * the options only on success. Cancel responds Cancel when the free registration is already done
 * and Close otherwise, so callers can tell the two apart.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Client.Helpers;
using ApplicationManager = Daldevel.RemoteDesktopManager.Managers.ApplicationManager;
using Path = System.IO.Path;
using RegistrationManager = Daldevel.RemoteDesktopManager.Managers.RegistrationManager;
using TrackingManager = Daldevel.RemoteDesktopManager.Managers.TrackingManager;
using ExtensionUtils = Daldevel.Utils.ExtensionUtils;
using ActionManager = Daldevel.RemoteDesktopManager.Managers.ActionManager;
using OptionManager = Daldevel.RemoteDesktopManager.Managers.OptionManager;
using RDMOManager = Daldevel.RemoteDesktopManager.Managers.RDMOManager;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using ImageResources = Daldevel.RemoteDesktopManager.Managers.ImageResources;
using License = Daldevel.RemoteDesktopManager.Managers.License;
using SerialFormatter = Daldevel.Licensing.SerialFormatter;
using Gdk;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
    public class RegistrationFreeOptionWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Button butCancel;

        [Builder.Object]
        private readonly Gtk.Image imgRDMLogo;

        [Builder.Object]
        private readonly Label lblDaysLeft;

        [Builder.Object]
        private readonly RadioButton rbRegisterLater;

        [Builder.Object]
        private readonly RadioButton rbSerialRegistration;

        [Builder.Object]
        private readonly SizeGroup sgUseSerial;

        [Builder.Object]
        private readonly Entry txtName;

        [Builder.Object]
        private readonly Entry txtSerial;

        /// <summary>
        /// Starts as Online, the enum's zero value, until one of the radio handlers sets it.
        /// </summary>
        private RegistrationFreeOptionWindow.RegistrationMode registrationMode;

        public RegistrationFreeOptionWindow() : this(BuilderHelper.CreateBuilder("Windows." + nameof(Client.Windows.RegistrationFreeOptionWindow))){}

        private RegistrationFreeOptionWindow(Builder builder) : base(builder.GetObject("RegistrationFreeOptionWindow").Handle)
        {
			
            builder.Autoconnect(this);
            this.Translate();

            this.imgRDMLogo.Pixbuf = ImageResources.ApplicationLarge;

            // Register later can be chosen only while free days remain and the free registration
            // isn't done yet, and it is hidden once the free registration is done.
            this.rbRegisterLater.Sensitive = this.IsRegisterLaterEnabled;
            this.rbRegisterLater.Visible = this.IsRegisterLaterVisible;


            // With no stored serial and register later allowed, that option is preselected.
            // Otherwise the serial option is preselected and filled from the stored name and
            // serial.
            if (string.IsNullOrEmpty(RegistrationManager.Serial) && this.IsRegisterLaterEnabled)
            {
                this.rbRegisterLater.Active = true;
            }
            else
            {
                this.rbSerialRegistration.Active = true;
                this.txtName.Text = OptionManager.Options.RegistrationName;
                this.txtSerial.Text = RegistrationManager.Serial;
            }
            
            this.SetRegistrationLabel();
        }

        private bool IsRegisterLaterEnabled
        {
            get
            {
                // Zero or negative days left disables the register-later option.
                return RegistrationManager.FreeRegistrationDaysLeft > 0 &&  !RegistrationManager.IsRegisteredFree;
            }
        }

        private bool IsRegisterLaterVisible
        {
            get
            {
                return !RegistrationManager.IsRegisteredFree;
            }
        }
        
        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(RegistrationManager.IsRegisteredFree ? ResponseType.Cancel : ResponseType.Close);
            Hide();
        }
        
        private void OnCreateFreeAccount(object sender, EventArgs args)
        {
            ActionManager.CreateRDMOAccount();
        }

        /// <summary>
        /// Reformats the whole serial after each insert and moves the cursor by the change in
        /// length, so separators added by the formatter don't leave the cursor behind. If
        /// formatting turns 4 characters into 5, the insert position advances by 1.
        /// </summary>
        private void OnInsert(object sender, TextInsertedArgs args)
        {
            Entry entry = sender as Entry;

            if (entry == null)
            {
                return;
            }

            int length = entry.Text.Length;

            entry.Text = SerialFormatter.FormatSerial(entry.Text);

            if (length != entry.Text.Length)
            {
                args.Position += entry.Text.Length - length;
            }
        }

        private void OnOk(object sender, EventArgs args)
        {
            if (this.ValidateRegistration())
            {
                this.Respond(ResponseType.Ok);
                Hide();
                Hide();
            }
        }

        private void OnOnlineRegistration(object sender, EventArgs args)
        {
            this.registrationMode = RegistrationFreeOptionWindow.RegistrationMode.Online;
        }

        private void OnRegisterLater(object sender, EventArgs args)
        {
            this.registrationMode = RegistrationFreeOptionWindow.RegistrationMode.Later;
        }

        private void OnSerialRegistration(object sender, EventArgs args)
        {
            this.registrationMode = RegistrationFreeOptionWindow.RegistrationMode.Serial;

            // Sets each widget in the serial size group to the sender's Active state. A sender
            // that isn't a RadioButton disables them all.
            var button = sender as RadioButton;

            ExtensionUtils.ForEach<Widget>(this.sgUseSerial.Widgets, widget => widget.Sensitive = button?.Active ?? false);
        }

        private void OnViewEnterpriseFeatures(object sender, EventArgs args)
        {
            TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteFeatures, TrackingManager.CampaignRegistration);
        }

        private void SetRegistrationLabel()
        {
            if (RegistrationManager.IsRegisteredFree)
            {
                this.lblDaysLeft.Text = UIResources.lblRegisteredTo + " " + OptionManager.Options.RegistrationName;
                this.butCancel.Label = UIResources.butCancel;
            }
            else
            {
                // A count below 2, including zero and negative values, uses the singular message,
                // while a count such as 5 uses the plural one.
                int numberOfDaysLeft = RegistrationManager.FreeRegistrationDaysLeft;

                if (numberOfDaysLeft < 2)
                {
                    this.lblDaysLeft.Text = string.Format(MsgResources.YouHaveXDayLeftToRegister, numberOfDaysLeft);
                }
                else if (numberOfDaysLeft > 1)
                {
                    this.lblDaysLeft.Text = string.Format(MsgResources.YouHaveXDaysLeftToRegister, numberOfDaysLeft);
                }
                else
                {
                    this.lblDaysLeft.Text = MsgResources.YouNeedToRegister;
                }
            }
        }

        private bool ValidateRegistration()
        {
            // Register later wipes any stored serial and name and always succeeds.
            if (this.registrationMode == RegistrationMode.Later)
            {
                OptionManager.Options.RegistrationSerial = string.Empty;
                OptionManager.Options.RegistrationName = string.Empty;

                return true;
            }
            else if (this.registrationMode == RegistrationMode.Online)
            {
                // Only an explicit true continues. A false or null result fails validation without
                // a message here.
                bool? state = RDMOManager.ApplyUserLicense();

                if (state == true)
                {
                    string name = string.Empty;

                    //try find name info from the access token claim
                    if (!string.IsNullOrEmpty(RDMOManager.WebProxy?.BearerToken))
                    {
                        string accessToken = RDMOManager.WebProxy.BearerToken;
                        // The name is the value of the first claim of type usr. Without a bearer
                        // token the name stays empty and validation fails.
                        name = new JwtSecurityTokenHandler().ReadJwtToken(accessToken).Claims.First(claim => claim.Type == "usr").Value;
                    }

                    if (string.IsNullOrEmpty(name))
                    {
                        return false;
                    }

                    // A key is generated locally from that name, the product name and version, and
                    // the current time, and only its Serial is stored.
                    OptionManager.Options.RegistrationSerial = License.GenerateKey(name,
                        ApplicationManager.Descriptor.LicenseProductName,
                        ApplicationManager.Descriptor.LicenseProductVersion, DateTime.Now, 1).Serial;

                    OptionManager.Options.RegistrationName = name;

                    // The account name is also sent as a standard registration before success is
                    // reported.
                    RDMOManager.SendRegistrationStandard(name);

                    return true;
                }
                else
                {
                    return false;
                }
            }

            // On the serial path a name is required first, and then the serial must pass
            // IsValidLicense. Each failure shows a validation message and keeps the dialog open.
            if (string.IsNullOrEmpty(this.txtName.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.PleaseEnterAYourNameOrCompanyName);
                return false;
            }

            string name1 = this.txtName.Text;
            string serial = this.txtSerial.Text;

            if (!RegistrationManager.IsValidLicense(serial))
            {
                UIManager.ShowValidationMessage(MsgResources.TheSerialNumberIsNotValid);
                return false;
            }
            if (this.registrationMode == RegistrationMode.Serial)
            {
                // Serials that are not trial serials are also reported as a standard registration
                // under the entered name.
                if (!License.IsTrial(serial, ApplicationManager.Descriptor.LicenseProductName, ApplicationManager.Descriptor.LicenseProductVersion))
                {
                    string name = this.txtName.Text;

                    RDMOManager.SendRegistrationStandard(name);
                }
            }


            // The serial is assigned only when it differs from the stored one, while the name is
            // always overwritten.
            if (serial != OptionManager.Options.RegistrationSerial)
            {
                OptionManager.Options.RegistrationSerial = serial;
            }
            OptionManager.Options.RegistrationName = name1;

            return true;
        }
        

        private enum RegistrationMode
        {
            Online,
            Serial,
            Later
        }
    }
}
