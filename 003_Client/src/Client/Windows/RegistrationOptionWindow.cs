/*
 * Runs the registration dialog, where the user licenses the program in one of three ways: an
 * enterprise trial serial, an enterprise serial with name and email, or a licence taken from a
 * data source. The three radio handlers record the chosen way in registrationMode, and each one
 * enables only its own group of widgets. The data source combo is rebuilt from the dataSources
 * list after every add, import or edit. On OK, VerifyTrial may first move a full serial out of the
 * trial box. ValidateSerial then checks the input and writes the result into
 * OptionManager.Options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using RegistrationService = Daldevel.RemoteDesktopManager.Kernel.RegistrationService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using Client.Helpers;
using Action = System.Action;
using Daldevel.Licensing;
using ImportExportService = Daldevel.RemoteDesktopManager.Kernel.ImportExportService;

namespace Client.Windows
{
    public class RegistrationOptionWindow : BaseModalDialog
    {
        /// <summary>
        /// Data sources that support licences, copied in the constructor. The combo is always
        /// rebuilt from this list, and edits replace entries in it by ID.
        /// </summary>
        private readonly List<BaseConnectionDataSource> dataSources = new List<BaseConnectionDataSource>();

        /// <summary>
        /// Values of registrationMode. They are set by the radio handlers and VerifyTrial, and read
        /// through the Is...Edition properties.
        /// </summary>
        private const int REGISTRATION_MODE_TRIAL = 0;
        private const int REGISTRATION_MODE_DATASOURCE = 1;
        private const int REGISTRATION_MODE_ENTERPRISE = 2;

        #region Fields

        [Builder.Object]
        private readonly Button butEdit;
        [Builder.Object]
        private readonly Button butEditSerial;
        [Builder.Object]
        private readonly ComboBox cbDataSource;
        [Builder.Object]
        private readonly Image imgAdd;
        [Builder.Object]
        private readonly Image imgEdit;
        [Builder.Object]
        private readonly Image imgEditSerial;
        [Builder.Object]
        private readonly Image imgImport;
        [Builder.Object]
        private readonly Label lblExpiration;
        [Builder.Object]
        private readonly RadioButton rbEnterprise;
        [Builder.Object]
        private readonly RadioButton rbEnterpriseTrial;
        [Builder.Object]
        private readonly RadioButton rbFromDataSource;
        [Builder.Object]
        private readonly SizeGroup sgDataSource;
        [Builder.Object]
        private readonly SizeGroup sgEnterprise;
        [Builder.Object]
        private readonly SizeGroup sgEnterpriseTrial;
        [Builder.Object]
        private readonly Entry txtSerial;
        [Builder.Object]
        private readonly Entry txtTrialSerial;

        [Builder.Object]
        private readonly Entry txtEmail;
        [Builder.Object]
        private readonly Entry txtName;

        /// <summary>
        /// The combo row last chosen in OnDataSourceChanged. It is read by ID, so it must match an
        /// entry of dataSources to be used.
        /// </summary>
        private BaseConnectionDataSource selectedDataSource;
        private int registrationMode;

        #endregion
        public RegistrationOptionWindow() : this(BuilderHelper.CreateBuilder("Windows.RegistrationOptionWindow"))
        {
            
        }

        #region Constructors
        RegistrationOptionWindow(Builder builder) : base(builder.GetObject("RegistrationOptionWindow").Handle)
        {
            // Fills every Builder.Object field and connects the handlers, so it must run before
            // any line below touches a widget.
            builder.Autoconnect(this);

            this.Translate();

            this.imgAdd.Pixbuf = ImageResources.RibbonAddSmall;
            this.imgEdit.Pixbuf = ImageResources.RibbonEditSmall;
            this.imgImport.Pixbuf = ImageResources.RibbonImportSmall;
            this.imgEditSerial.Pixbuf = ImageResources.RibbonEditSmall;

            if (RegistrationManager.LicenseDatasourceID != Guid.Empty)
                this.rbFromDataSource.Active = true;

            // Replaces the field initializer's empty list with only the data sources whose
            // security supports licences.
            this.dataSources = DataSourceManager.DataSources.Where(d => d.Security.IsLicensesSupported).ToList();

            // Trial mode is chosen when there is no stored serial, the stored name is the literal
            // TRIAL, or the registration manager reports a trial.
            if (string.IsNullOrWhiteSpace(OptionManager.Options.RegistrationSerial) || OptionManager.Options.RegistrationName == "TRIAL" || RegistrationManager.IsTrial)
            {
                this.rbEnterpriseTrial.Active = true;
                this.txtTrialSerial.Text = OptionManager.Options.RegistrationSerial;
                this.lblExpiration.Visible = true;
                this.lblExpiration.Text = RegistrationManager.GetTrialRemainingDaysLabel();
            }
            else
            {
                this.rbEnterprise.Active = true;
                this.txtEmail.Text = OptionManager.Options.RegistrationEmail;
                this.txtName.Text = OptionManager.Options.RegistrationName;
                this.txtSerial.Text = OptionManager.Options.RegistrationSerial;

                // A stored non-default serial is shown read-only. The edit-serial button
                // (OnEditSerial) unlocks and clears it.
                if (!OptionManager.Options.UseDefaultRegistration && !string.IsNullOrEmpty(OptionManager.Options.RegistrationSerial))
                {
                    this.txtSerial.Sensitive = false;
                    this.butEditSerial.Sensitive = true;
                }
            }

            // When an upgrade expiration exists, this text replaces the trial days label set
            // above.
            if (RegistrationService.UpgradeExpiration.HasValue)
            {
                this.lblExpiration.Visible = true;
                this.lblExpiration.Text = string.Format(UIResources.lblFreeUpgradeUntilX, RegistrationService.UpgradeExpiration.Value.ToLongDateString());
            }

            // Called with no selection, so no combo row is made active at start.
            this.FillPopUpButton();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set only when ValidateSerial stores a serial different from the one already in the
        /// options.
        /// </summary>
        public bool HasChanged { get; private set; }

        bool IsDataSourceRegistration => this.registrationMode == REGISTRATION_MODE_DATASOURCE;

        bool IsEnterpriseEdition => this.registrationMode == REGISTRATION_MODE_ENTERPRISE;

        bool IsEnterpriseTrialEdition => this.registrationMode == REGISTRATION_MODE_TRIAL;
        #endregion

        #region Methods
        #region Private
        /// <summary>
        /// Opens the data source editor on the given object. It keeps the object only when the
        /// editor returns Ok, and it always refreshes the combo afterwards.
        /// </summary>
        void EditDataSource(BaseConnectionDataSource dataSource)
        {
            try
            {
                if (dataSource == null)
                    return;

                using (DataSourceWindow wnd = new DataSourceWindow(dataSource))
                {
                    ResponseType response = (ResponseType)wnd.Run();

                    if (response != ResponseType.Ok)
                        return;
                }

                // Swaps out any entry with the same ID, so an edited source replaces its old copy
                // instead of being listed twice. The result goes to the end of the list.
                this.dataSources.Remove(this.dataSources.FirstOrDefault(d => d.ID == dataSource.ID));
                this.dataSources.Add(dataSource);
            }
            finally
            {
                // Runs even on cancel or on a null argument. A cancelled new source has no match
                // in the list, so no row is selected then.
                this.FillPopUpButton(dataSource);
            }
        }

        /// <summary>
        /// Rebuilds the combo rows from dataSources. Each row holds the icon in column 0, the name
        /// in column 1 and the data source itself in column 2.
        /// </summary>
        void FillPopUpButton(BaseConnectionDataSource selected = null)
        {
            (this.cbDataSource.Model as ListStore)?.Clear();

            foreach (BaseConnectionDataSource dataSource in this.dataSources)
            {
                // If the model is not a ListStore, nothing is appended and the iterator falls back
                // to TreeIter.Zero.
                TreeIter itr = (this.cbDataSource.Model as ListStore)?.AppendValues(dataSource.ImageSmall.ToPixbuf(), dataSource.Name, dataSource) ?? TreeIter.Zero;

                // With a null selection, the nullable comparison is never true, so no row is
                // activated.
                if (dataSource.ID == selected?.ID)
                    this.cbDataSource.SetActiveIter(itr);
            }
        }

        void OnDataSourceAdd(object sender, EventArgs args)
        {
            using (AddDataSourceWindow wnd = new AddDataSourceWindow(
                DataSourceTypeManager.DataSourceTypes.Where(d => d.Security.IsLicensesSupported)
                                                     .ToArray()))
            {
                if ((ResponseType)wnd.Run() != ResponseType.Accept || wnd.SelectedDataSource == null)
                {
                    wnd.Destroy();
                    return;
                }

                // Clones the chosen template and gives it a fresh ID, so the new source never
                // shares an ID with an existing entry.
                BaseConnectionDataSource dataSource = wnd.SelectedDataSource.Clone();
                dataSource.ID = Guid.NewGuid();
                this.EditDataSource(dataSource);

                wnd.Destroy();
            }
        }

        void OnDataSourceChanged(object sender, EventArgs args)
        {
            // Returns when no row is active, for example after the model has been cleared.
            if (!this.cbDataSource.GetActiveIter(out TreeIter iter))
                return;

            this.butEdit.Sensitive = !this.dataSources.IsEmpty();

            // Column 2 is where FillPopUpButton stores the data source object.
            this.selectedDataSource = (BaseConnectionDataSource)this.cbDataSource.Model.GetValue(iter, 2);
        }

        void OnDataSourceEdit(object sender, EventArgs args)
        {
            if (this.dataSources.IsEmpty())
                return;

            // Looks the selection up in the list by ID, so the copy that gets edited is the one
            // held in dataSources.
            BaseConnectionDataSource dataSource = this.dataSources.FirstOrDefault(d => d.ID == this.selectedDataSource.ID);

            this.EditDataSource(dataSource);
        }

        void OnDataSourceImport(object sender, EventArgs args)
        {
            // Only the first chosen file and the first data source in it are used.
            UIManager.ShowOpenPanel(FilterConsts.RDD_FILTER, false, fileNames =>
            {
                if(fileNames.IsNullOrEmpty())
                    return;

                string fileName = fileNames[0];

                if (string.IsNullOrEmpty(fileName))
                    return;


                BaseConnectionDataSource[] dataSources = ImportExportService.ImportDataSource(fileName);

                if (dataSources.IsNullOrEmpty())
                    return;

                BaseConnectionDataSource dataSource = dataSources[0];

                if (dataSource == null)
                    return;

                // Rejects imports that cannot carry a licence, the same filter the constructor
                // applies.
                if (!dataSource.Security.IsLicensesSupported)
                {
                    UIManager.ShowValidationMessage(MsgResources.ThisDataSourceDoesNotSupportLicensing);
                    return;
                }

                // A new ID keeps the import from replacing an existing entry in EditDataSource.
                // Clearing IsDefault stops it from being marked as the default source.
                dataSource.ID = Guid.NewGuid();
                dataSource.IsDefault = false;
                this.EditDataSource(dataSource);
            }, null);
        }

        void OnEditionDataSource(object sender, EventArgs args)
        {
            this.registrationMode = REGISTRATION_MODE_DATASOURCE;

            RadioButton button = sender as RadioButton;

            // Enables this group only while the sending radio is active. A cast failure or an
            // inactive radio disables it.
            this.sgDataSource.Widgets.ForEach(widget => widget.Sensitive = button?.Active ?? false);

            this.butEdit.Sensitive = !this.dataSources.IsEmpty();
        }

        void OnEditionEnterprise(object sender, EventArgs args)
        {
            this.registrationMode = REGISTRATION_MODE_ENTERPRISE;

            RadioButton button = sender as RadioButton;

            this.sgEnterprise.Widgets.ForEach(widget => widget.Sensitive = button?.Active ?? false);
        }

        void OnEditionEnterpriseTrial(object sender, EventArgs args)
        {
            this.registrationMode = REGISTRATION_MODE_TRIAL;

            RadioButton button = sender as RadioButton;

            this.sgEnterpriseTrial.Widgets.ForEach(widget => widget.Sensitive = button?.Active ?? false);

        }

        void OnEditSerial(object sender, EventArgs args)
        {
            this.txtSerial.Sensitive = true;
            this.txtSerial.Text = string.Empty;
        }

        /// <summary>
        /// Reformats the serial after each insertion. It then moves the insert position by the
        /// change in length, so typing continues after the inserted text. Example: if the text is 5
        /// characters before formatting and 6 after, the position moves forward by 1.
        /// </summary>
        void OnInsert(object sender, TextInsertedArgs args)
        {
            Entry entry = sender as Entry;

            if (entry == null) return;

            int initialLength = entry.Text.Length;

            entry.Text = SerialFormatter.FormatSerial(entry.Text);

            if (initialLength != entry.Text.Length)
                args.Position = args.Position + entry.Text.Length - initialLength;
        }

        void OnOk(object sender, EventArgs args)
        {
            // Must run before validation, because it can change the mode from trial to enterprise.
            this.VerifyTrial();

            if (this.ValidateSerial())
            {
                this.Respond(ResponseType.Ok);
                // The dialog is only hidden here, not destroyed, so the caller can still read
                // HasChanged after Run returns.
                this.Hide();
            }
        }

        void OnRequestTrial(object sender, EventArgs args)
        {
            RegistrationManager.RequestTrial();
        }

        /// <summary>
        /// Validates the input for the current mode and stores it in the options. It returns false
        /// after showing a message (or silently on a cancelled connection), and true when the
        /// registration was accepted.
        /// </summary>
        bool ValidateSerial()
        {
            string userOrDomainName;
            string userInput, serial;

            if (this.IsDataSourceRegistration)
            {
                if (this.selectedDataSource == null)
                    return false;

                BaseConnectionDataSource dataSource = this.dataSources?.FirstOrDefault(d => d.ID == this.selectedDataSource.ID);

                if (dataSource == null)
                    return false;

                try
                {
                    // A clone is passed, so the registration attempt cannot change the copy kept
                    // in dataSources.
                    if (RegistrationManager.TrySetSerialFromUser(dataSource.Clone()))
                    {
                        // Only a data source not already in the options is added, saved, and made
                        // the current source.
                        if (OptionManager.Options.DataSources.All(d => d.ID != dataSource.ID))
                        {
                            dataSource = dataSource.Clone();

                            OptionManager.Options.DataSourceList.Add(dataSource);
                            OptionManager.SaveOptions(true);

                            try
                            {
                                UIManager.FrmMain.RefreshDataSources();
                            }
                            finally
                            {
                                // Runs even if refreshing the main window throws, so the new
                                // source is still made current and its security is loaded.
                                DataSourceManager.DataSource = dataSource;
                                SecurityManager.LoadSecurity(dataSource);
                            }
                        }

                        return true;
                    }

                    UIManager.ShowValidationMessage(MsgResources.UserHasNotBeenAssignedAValidSerial);
                    return false;
                }
                catch (Exception ex)
                {
                    // The user cancelling the connection gives no message. Any other error is
                    // logged and reported as a connection failure.
                    if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                        return false;

                    LogManager.LogSilentError(ex);
                    UIManager.ShowValidationMessage(MsgResources.UnableToConnectToTheDataSource);
                    return false;
                }
            }

            // The trial and enterprise paths drop any data source licence link.
            RegistrationManager.LicenseDatasourceID = Guid.Empty;
            userOrDomainName = string.Empty;

            if (this.IsEnterpriseTrialEdition)
            {
                // Trial registration stores the literal name TRIAL with an empty email, and the
                // serial taken from the trial box.
                userInput = @"TRIAL";
                serial = this.txtTrialSerial.Text;
            }
            else
            {
                // A name of TRIAL in any letter case is cleared, so the required-name check below
                // rejects it in enterprise mode.
                if (!this.IsDataSourceRegistration && this.txtName.Text.ToUpper() == @"TRIAL")
                    this.txtName.Text = string.Empty;
                
                if (string.IsNullOrEmpty(this.txtName.Text))
                {
                    UIManager.ShowValidationMessage(MsgResources.PleaseEnterAYourNameOrCompanyName);
                    return false;
                }

                if (string.IsNullOrEmpty(this.txtEmail.Text) || !ValidationHelper.IsValidEmail(this.txtEmail.Text))
                {
                    UIManager.ShowValidationMessage(MsgResources.PleaseEnterAValidEmail);
                    return false;
                }

                userOrDomainName = this.txtEmail.Text;
                userInput = this.txtName.Text;
                serial = this.txtSerial.Text;
            }

            // An invalid serial that still decodes to a product licence gets a message naming the
            // key type. For this product's non-free keys, the suggested download also names the
            // enterprise edition.
            if (!RegistrationManager.IsValidLicense(serial))
            {
                ProductLicense license = RegistrationManager.GetProductLicense(serial);

                string msg = MsgResources.TheSerialNumberIsNotValid;

                if (license != null)
                {
                    msg+= "\r\n\r\n" + MsgResources.YouHaveEnteredAKeyOfType + license.GetDescription() + @".";

                    if (license.Product == ProductLicense.ProductNames.RemoteDesktopManager)
                    {
                        string prodName = license.GetDescription();

                        if (license.Type != ProductLicense.ProductTypes.Free)
                            prodName += @" " + BusinessResources.ApplicationEdition_Enterprise;

                        msg += "\r\n" + String.Format(MsgResources.ToUseThisLicenseYouMustDownloadXFromOurWebsite,
                                             prodName);
                    }
                }

                UIManager.ShowValidationMessage(msg);
                return false;
            }

            // Only a non-trial serial in enterprise mode is checked online. Any result other than
            // the three rejections below is accepted.
            if (this.IsEnterpriseEdition && !RegistrationManager.IsTrialLicense(serial))
            {
                ValidateLicenseOnlineResult verifyOnline = RDMOManager.SendRegistrationEnterprise(serial, userOrDomainName);
                
                if (verifyOnline == ValidateLicenseOnlineResult.InvalidEmail)
                {
                    UIManager.ShowValidationMessage(MsgResources.UnableToValidateSerialNumberOnlineInvalidEmail);
                    return false;
                }

                if (verifyOnline == ValidateLicenseOnlineResult.InvalidSerial)
                {
                    UIManager.ShowValidationMessage(MsgResources.UnableToValidateSerialNumberOnlineInvalidSerial);
                    return false;
                }

                if (verifyOnline == ValidateLicenseOnlineResult.BlackListed)
                {
                    UIManager.ShowValidationMessage(MsgResources.UnableToValidateSerialNumberOnlineBlackListed);
                    return false;
                }
            }

            // Compares with the stored serial, so HasChanged stays false when the same serial is
            // submitted again.
            if (serial != OptionManager.Options.RegistrationSerial)
            {
                OptionManager.Options.RegistrationSerial = serial;
                HasChanged = true;
            }

            OptionManager.Options.RegistrationEmail = userOrDomainName;
            OptionManager.Options.RegistrationName = userInput;
            OptionManager.Options.EditionSelected = true;
            // Shows the free-upgrade-over notice again after a new registration.
            OptionManager.Options.DontShowFreeUpgradePeriodOver = false;

            return true;
        }

        /// <summary>
        /// Converts the trial choice into an enterprise registration when the trial box holds a
        /// valid serial that is not a trial licence.
        /// </summary>
        void VerifyTrial()
        {
            if (!this.IsEnterpriseTrialEdition || string.IsNullOrEmpty(this.txtTrialSerial.Text)) return;

            string serial = this.txtTrialSerial.Text;

            // Real trial serials and invalid serials are left in place, so ValidateSerial handles
            // them in trial mode.
            if (RegistrationManager.IsTrialLicense(serial)) return;

            if (!RegistrationManager.IsValidLicense(serial))
                return;

            // Moves the serial to the enterprise box and switches the mode, but the radio buttons
            // are not changed. ValidateSerial will then require a name and an email.
            this.txtSerial.Text = serial;
            this.txtTrialSerial.Text = string.Empty;
            this.registrationMode = REGISTRATION_MODE_ENTERPRISE;
        }
        #endregion
        #endregion
    }
}
