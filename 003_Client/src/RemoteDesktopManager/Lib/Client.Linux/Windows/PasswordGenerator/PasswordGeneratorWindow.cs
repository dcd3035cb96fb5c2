/*
 * Runs a modal GTK dialog that previews generated passwords and manages password configuration
 * templates. The mode combo box swaps in a view widget for that mode, and the view reads and
 * writes a PasswordConfiguration. The template combo box lists a default row at index 0, then an
 * optional row built from a connection's complexity rules, then local option templates, then
 * shared data source templates. One configuration per mode lives in an in-memory dictionary.
 * Before each mode or template change, the controls are written back into the previous mode's
 * entry, so edits survive switching. Generate fills a list with up to 30 passwords, and clicking
 * one shows its phonetic form and strength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Views.Controls;
using Client.Views.PasswordGenerator;
using Gdk;
using Gtk;
using Client.Helpers;
using Client.Linux;
using Pango;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Client.Windows.PasswordGenerator
{
    public class PasswordGeneratorWindow : BaseModalDialog
    {
        /// <summary>
        /// Number of generation attempts per Generate click. Empty or forbidden results are
        /// dropped, so the list can hold fewer rows than this.
        /// </summary>
        private const int MAX_PREVIEW_PASSWORDS = 30;

        /// <summary>
        /// Fields marked with Builder.Object are assigned by builder.Autoconnect from builder
        /// objects of the same name, so each field name must match a widget ID in the builder
        /// definition.
        /// </summary>
        [Builder.ObjectAttribute] private readonly Box boxGeneratorModeView;
        [Builder.ObjectAttribute] private readonly Button butAddTemplate;
        [Builder.ObjectAttribute] private readonly Button butRemoveTemplate;
        [Builder.ObjectAttribute] private readonly Button butSelect;
        [Builder.ObjectAttribute] private readonly ComboBox cbMode;
        [Builder.ObjectAttribute] private readonly ComboBox cbTemplate;
        [Builder.ObjectAttribute] private readonly Image imgPasswordGen;
        [Builder.ObjectAttribute] private readonly Image imgAddTemplate;
        [Builder.ObjectAttribute] private readonly Image imgRemoveTemplate;
        /// <summary>
        /// Column 0 holds the localized mode label and column 1 holds the PasswordGeneratorMode
        /// value; code elsewhere reads column 1 by index.
        /// </summary>
        [Builder.ObjectAttribute] private readonly TreeStore modeStore;
        [Builder.ObjectAttribute] private readonly TreeStore passwordStore;
        [Builder.ObjectAttribute] private readonly TreeView passwordTreeView;
        /// <summary>
        /// Column 0 holds the display name and column 1 holds the PasswordConfiguration. Row 0 is
        /// always the default entry, which SelectedTemplatePasswordConfiguration treats as no
        /// template.
        /// </summary>
        [Builder.ObjectAttribute] private readonly TreeStore templateStore;
        [Builder.ObjectAttribute] private readonly TextView txtViewKeyWords;

        private readonly PasswordComplexity complexity;
        private readonly PasswordStrengthEntry passwordStrengthEntry;
        /// <summary>
        /// True when complexity was supplied. FillTemplateList then adds the complexity row at
        /// index 1, and the constructor selects that row.
        /// </summary>
        private readonly bool isPasswordComplexityFromConnection;
        /// <summary>
        /// Holds one configuration per mode, each created empty in the constructor. Unsaved edits
        /// made in the default row are kept here while the user switches modes.
        /// </summary>
        private readonly Dictionary<PasswordGeneratorMode, PasswordConfiguration> defaultPasswordConfigurations;

        /// <summary>
        /// Null for any mode that the switch in OnModeChange does not map to a view. Every save and
        /// load call goes through ?., so those calls then do nothing.
        /// </summary>
        private PasswordGeneratorModeView currentModeView;
        /// <summary>
        /// The mode that was shown before the latest change.
        /// SavePreviousDefaultPasswordConfiguration uses it to write the controls into the right
        /// dictionary entry, and then updates it.
        /// </summary>
        private PasswordGeneratorMode previousPasswordGeneratorMode;
        /// <summary>
        /// True while a row other than row 0 is selected. The mode controls are then disabled, and
        /// the per-mode defaults are not overwritten.
        /// </summary>
        private bool isTemplate;

        public PasswordGeneratorWindow(bool withSelectButton, PasswordComplexity complexity)
            : this(withSelectButton, complexity, BuilderHelper.CreateBuilder("Windows.PasswordGenerator.PasswordGeneratorWindow"))
        {
        }

        /// <summary>
        /// A field initializer, evaluated once per window before the constructor body runs. It
        /// requires a data source with supported security, online mode, settings support, and the
        /// SaveDataSourceSettings right. It decides whether shared templates may be created or
        /// removed.
        /// </summary>
        private readonly bool hasDataSourceAccess =
            DataSourceService.DataSource != null
            && DataSourceService.DataSource.Security != null
            && DataSourceService.DataSource.Security.IsSupported
            && !OfflineManager.IsOffline
            && DataSourceService.DataSource.IsDataSourceSettingsSupported
            && SecurityRoleManager.HasAccess(
                SecurityRoleDataSourceRight.SaveDataSourceSettings);

        /// <summary>
        /// The base dialog wraps the native handle of the builder's top-level object named
        /// PasswordGeneratorWindow.
        /// </summary>
        private PasswordGeneratorWindow(bool withSelectButton, PasswordComplexity complexity, Builder builder)
            : base(builder.GetObject(nameof(PasswordGeneratorWindow)).Handle)
        {
            // Must run before any Builder.Object field is touched below, because it assigns those
            // fields and wires the signal handlers.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            passwordStrengthEntry = new PasswordStrengthEntry(builder.GetObject("txtPasswordStrength").Handle);

            this.complexity = complexity;
            isPasswordComplexityFromConnection = complexity != null;

            imgPasswordGen.Pixbuf = (Pixbuf)ImageResources.RibbonPasswordGeneratorLarge;
            imgAddTemplate.Pixbuf = (Pixbuf)ImageResources.RibbonAddSmall;
            imgRemoveTemplate.Pixbuf = (Pixbuf)ImageResources.RibbonTrashSmall;
            butSelect.Visible = withSelectButton;
            previousPasswordGeneratorMode = PasswordGeneratorMode.SimpleRandomPassword;
            isTemplate = false;
            defaultPasswordConfigurations = new Dictionary<PasswordGeneratorMode, PasswordConfiguration>();

            // For each localized mode value, this adds an empty default configuration and a combo
            // row, and makes SimpleRandomPassword the starting mode.
            EnumHelper.EachLocalizedValue<PasswordGeneratorMode>(
                (mode, value) =>
                {
                    // Dictionary.Add throws on a duplicate key, so each mode value must be
                    // supplied once.
                    defaultPasswordConfigurations.Add(mode, new PasswordConfiguration());
                    var iter = modeStore.AppendValues(value, mode);

                    if (mode == PasswordGeneratorMode.SimpleRandomPassword)
                    {
                        cbMode.SetActiveIter(iter);
                    }
                }
            );
            // FillTemplateList ends by setting Active to 0. The next line then moves the selection
            // to the complexity row (index 1) when a complexity was passed.
            FillTemplateList();
            cbTemplate.Active = isPasswordComplexityFromConnection ? 1 : 0;
            // The template combo is locked only when ForceDefaultPasswordTemplate holds. That
            // needs connection complexity and the selected template to be the data source's
            // existing default, with forcing switched on.
            cbTemplate.Sensitive = !ForceDefaultPasswordTemplate;
        }

        /// <summary>
        /// Returns column 0 of the selected preview row, or null when no row is selected.
        /// </summary>
        public string SelectedPassword
        {
            get
            {
                if (passwordTreeView.Selection.GetSelected(out var model, out var iter))
                {
                    return model.GetValue(iter, 0).ToString();
                }

                return null;
            }
        }

        /// <summary>
        /// The getter falls back to SimpleRandomPassword when no row is active. The setter walks
        /// the rows and activates the first one whose column 1 matches; if none matches, the
        /// selection is left unchanged.
        /// </summary>
        private PasswordGeneratorMode SelectedPasswordGeneratorMode
        {
            get
            {
                if (cbMode.GetActiveIter(out var iter))
                {
                    return (PasswordGeneratorMode) modeStore.GetValue(iter, 1);
                }

                return PasswordGeneratorMode.SimpleRandomPassword;
            }
            set
            {
                if (modeStore.GetIterFirst(out var iter))
                {
                    do
                    {
                        if ((PasswordGeneratorMode) modeStore.GetValue(iter, 1) == value)
                        {
                            cbMode.SetActiveIter(iter);
                            return;
                        }
                    } while (modeStore.IterNext(ref iter));
                }
            }
        }

        /// <summary>
        /// Returns the dictionary entry for the current mode. This is the same object that the
        /// views write into, not a copy.
        /// </summary>
        private PasswordConfiguration SelectedDefaultPasswordConfiguration =>
            defaultPasswordConfigurations.TryGetValue(SelectedPasswordGeneratorMode, out var passwordConfiguration)
                ? passwordConfiguration
                : null;

        /// <summary>
        /// Row 0 counts as no template and yields null; any other active row yields its stored
        /// configuration.
        /// </summary>
        private PasswordConfiguration SelectedTemplatePasswordConfiguration
        {
            get
            {
                if (cbTemplate.GetActiveIter(out var iter)
                    && cbTemplate.Active != 0)
                {
                    return (PasswordConfiguration) templateStore.GetValue(iter, 1);
                }

                return null;
            }
        }

        /// <summary>
        /// A selected template wins; otherwise the current mode's default is used. For example, row
        /// 0 with the Pattern mode active returns defaultPasswordConfigurations[Pattern].
        /// </summary>
        private PasswordConfiguration SelectedPasswordConfiguration =>
            SelectedTemplatePasswordConfiguration ?? SelectedDefaultPasswordConfiguration;

        /// <summary>
        /// True only when forcing is enabled, the default template ID exists in the settings, the
        /// selected template has that ID, and a connection complexity was given.
        /// </summary>
        private bool ForceDefaultPasswordTemplate
        {
            get
            {
                DataSourceSettings currentDataSourceSettings = DataSourceManager.DataSourceSettings;
                bool isDefaultPasswordTemplateExists = currentDataSourceSettings.PasswordConfigurationTemplates.Any(
                    t => t.ID == currentDataSourceSettings.DefaultPasswordTemplate);

                bool isSelectedPasswordTemplateDefaultTemplate =
                    SelectedTemplatePasswordConfiguration != null 
                    && currentDataSourceSettings.DefaultPasswordTemplate == SelectedTemplatePasswordConfiguration.ID;

                return currentDataSourceSettings.ForceDefaultPasswordTemplate
                       && isDefaultPasswordTemplateExists
                       && isSelectedPasswordTemplateDefaultTemplate
                       && isPasswordComplexityFromConnection;
            }
        }

        #region Events

        /// <summary>
        /// Captures the controls into the current mode's default, validates them, chooses local or
        /// shared storage, then asks for a name. It builds a fresh configuration from the controls,
        /// so the template does not share an object with the per-mode default.
        /// </summary>
        private void OnAddTemplate(object sender, EventArgs args)
        {
            SavePasswordConfigurationFromControls(SelectedDefaultPasswordConfiguration);

            // For example, Length 8 with RequiredChars 10 is rejected, but only in
            // AdvancedSettings mode; other modes skip this check.
            if (SelectedDefaultPasswordConfiguration.RequiredChars > SelectedDefaultPasswordConfiguration.Length
                && SelectedDefaultPasswordConfiguration.Mode == PasswordGeneratorMode.AdvancedSettings)
            {
                UIManager.ShowErrorMessage(MsgResources.PasswordLengthMustBeEqualOrGreaterThanTheAmountOfRequiredCharacters);
                return;
            }

            // Without the enterprise edition or data source access, the template is stored
            // locally. With access and local rights the user chooses: Yes means local, No means
            // shared, and Cancel aborts. With access but no local rights, the template is forced
            // to shared.
            bool saveLocally = true;
            if (RegistrationService.IsEnterpriseEdition && hasDataSourceAccess)
            {
                if (PasswordTemplateManager.HasLocalAccess)
                {
                    var result = UIManager.ShowYesNoCancelMessage(null,
                        MsgResources.DoYouWantToCreateASharedOrLocalTemplate,
                        MsgResources.CreateALocalTemplate,
                        MsgResources.CreateASharedTemplate);
                    if (result == DialogResult.Cancel)
                    {
                        return;
                    }

                    saveLocally = result == DialogResult.Yes;
                }
                else
                {
                    saveLocally = false;
                }
            }

            var templateWindow = new PasswordGeneratorSaveTemplateWindow();
            if (templateWindow.Run() == (int) ResponseType.Ok)
            {
                // The duplicate-name check compares exact names against local option templates
                // only.
                if (OptionManager.Options.PasswordConfigurationTemplates.Any(passwordConfigurationTemplate =>
                    passwordConfigurationTemplate.Name == templateWindow.Value))
                {
                    UIManager.ShowErrorMessage(MsgResources.DuplicateTemplateName);
                    return;
                }

                var passwordConfiguration = new PasswordConfiguration();
                SavePasswordConfigurationFromControls(passwordConfiguration);
                passwordConfiguration.Name = templateWindow.Value;
                if (saveLocally)
                {
                    OptionManager.Options.PasswordConfigurationTemplates.Add(passwordConfiguration);
                    OptionManager.SaveOptions(false);
                }
                else
                {
                    DataSourceSettings dataSourceSettings = ConnectionManager.DataSourceSettings;
                    // Shared templates are marked IsShared. SetButRemoveTemplateSensitivity later
                    // requires data source access to remove them.
                    passwordConfiguration.IsShared = true;
                    dataSourceSettings.PasswordConfigurationTemplates.Add(passwordConfiguration);
                    DataSourceManager.SaveDataSourceSettings(ConnectionManager.DataSource, dataSourceSettings);
                }
            }

            templateWindow.Destroy();

            // Rebuilds the list so the new template appears. The rebuild resets the selection to
            // the default row.
            FillTemplateList();
        }

        /// <summary>
        /// Removes the selected configuration from both the local and the shared lists by reference
        /// equality, saving after each removal.
        /// </summary>
        private void OnRemoveTemplate(object sender, EventArgs args)
        {
            if (UIManager.ShowYesNoQuestionMessage(MsgResources.DoYouReallyWantToDeleteThisTemplate)
                != DialogResult.Yes)
            {
                return;
            }

            // Iterates backwards so that RemoveAt does not shift indexes that have not been
            // visited yet. SelectedPasswordConfiguration still returns the removed object, because
            // the store is rebuilt only at the end.
            for (var i = OptionManager.Options.PasswordConfigurationTemplates.Count - 1; i >= 0; i--)
            {
                if (OptionManager.Options.PasswordConfigurationTemplates[i] == SelectedPasswordConfiguration)
                {
                    OptionManager.Options.PasswordConfigurationTemplates.RemoveAt(i);
                    OptionManager.SaveOptions(false);
                }
            }

            DataSourceSettings dataSourceSettings = ConnectionManager.DataSourceSettings;
            for (var i = dataSourceSettings.PasswordConfigurationTemplates.Count - 1; i >= 0; i--)
            {
                if (dataSourceSettings.PasswordConfigurationTemplates[i] == SelectedPasswordConfiguration)
                {
                    dataSourceSettings.PasswordConfigurationTemplates.RemoveAt(i);
                    ConnectionManager.SaveDataSourceSettings(dataSourceSettings);
                }
            }

            FillTemplateList();
        }

        private void OnGenerate(object sender, EventArgs args)
        {
            // Only the default row has editable controls, so only then are the controls copied
            // into the per-mode default before generating.
            if (cbTemplate.Active == 0)
            {
                SavePasswordConfigurationFromControls(SelectedDefaultPasswordConfiguration);
            }

            GeneratePreviewPassword();
        }

        private void OnCopyClipboard(object sender, EventArgs args)
        {
            if (SelectedPassword != null)
            {
                ClipboardManager.SetText(SelectedPassword);
            }
        }

        private void OnForbiddenPassword(object sender, EventArgs args)
        {
            var window = new PasswordGeneratorForbiddenWindow();
            window.Run();
            window.Destroy();
        }

        private void OnClose(object sender, EventArgs args)
        {
            // For a template row, this writes the controls into that template object in memory.
            SavePasswordConfigurationFromControls(SelectedPasswordConfiguration);
            SaveDefaultPasswordConfigurationsToApplication();

            Respond(ResponseType.Close);
            Hide();
        }

        private void OnSelect(object sender, EventArgs args)
        {
            SaveDefaultPasswordConfigurationsToApplication();
            
            Respond(ResponseType.Accept);
            Hide();
        }

        private void OnTemplateChange(object sender, EventArgs args)
        {
            // Must run before isTemplate changes. It skips saving when isTemplate is already true,
            // so the default row's edits are stored only while it is still marked as the default.
            SavePreviousDefaultPasswordConfiguration();

            if (cbTemplate.Active == 0)
            {
                isTemplate = false;

                cbMode.Sensitive = true;
                boxGeneratorModeView.Sensitive = true;
                butAddTemplate.Sensitive = hasDataSourceAccess || PasswordTemplateManager.HasLocalAccess;
                butRemoveTemplate.Sensitive = false;

                // Returning to the default row resets the mode to the first mode row.
                cbMode.Active = 0;
            }
            else
            {
                isTemplate = true;

                cbMode.Sensitive = false;
                boxGeneratorModeView.Sensitive = false;
                butAddTemplate.Sensitive = false;

                // Remove stays enabled only for a removable template; see
                // SetButRemoveTemplateSensitivity.
                SetButRemoveTemplateSensitivity();
            }

            // Moves the mode combo to the selected configuration's mode, which may swap the view,
            // and then loads its values.
            SetControlsFromPasswordConfiguration(SelectedPasswordConfiguration);
        }

        private void OnModeChange(object sender, EventArgs args)
        {
            SavePreviousDefaultPasswordConfiguration();

            // The old view is removed first so that only one mode view is ever packed in the box.
            boxGeneratorModeView.ClearWidgets();

            switch (SelectedPasswordGeneratorMode)
            {
                case PasswordGeneratorMode.SimpleRandomPassword:
                    currentModeView =
                        new PasswordGeneratorDefaultView(SelectedPasswordConfiguration);
                    boxGeneratorModeView.Add(currentModeView);
                    break;
                case PasswordGeneratorMode.PronounceablePassword:
                    currentModeView =
                        new PasswordGeneratorPronounceableView(SelectedPasswordConfiguration);
                    boxGeneratorModeView.Add(currentModeView);
                    break;
                case PasswordGeneratorMode.Readable:
                    currentModeView = new PasswordGeneratorReadableView(SelectedPasswordConfiguration);
                    boxGeneratorModeView.Add(currentModeView);
                    break;
                case PasswordGeneratorMode.AdvancedSettings:
                    currentModeView = new PasswordGeneratorAdvancedSettingsView(SelectedPasswordConfiguration);
                    boxGeneratorModeView.Add(currentModeView);
                    break;
                case PasswordGeneratorMode.Pattern:
                    currentModeView = new PasswordGeneratorPatternView(SelectedPasswordConfiguration);
                    boxGeneratorModeView.Add(currentModeView);
                    break;
                default:
                    currentModeView = null;
                    break;
            }

            // The view receives the configuration in its constructor and then loads it explicitly
            // here.
            currentModeView?.LoadPasswordConfigurationIntoView(SelectedPasswordConfiguration);

            // Templates cannot be added from a template row or in SSH mode, and adding needs
            // either shared or local rights.
            butAddTemplate.Sensitive = !isTemplate &&
                                       SelectedPasswordGeneratorMode != PasswordGeneratorMode.SSH &&
                                       (hasDataSourceAccess || PasswordTemplateManager.HasLocalAccess);
        }

        private void OnPasswordClick(object sender, EventArgs args)
        {
            if (SelectedPassword == null)
            {
                return;
            }

            // Shows the phonetic text when the helper succeeds; otherwise it shows a localized
            // notice. The strength meter is updated either way.
            if (PasswordGeneratorHelper.GetPhoneticRepresentationOfString(SelectedPassword, out var passwordPhoneticString))
            {
                txtViewKeyWords.Buffer.Text = passwordPhoneticString;
            }
            else
            {
                txtViewKeyWords.Buffer.Text = UIResources.lblThePhoneticRepresentationCannotBeGenerated;
            }

            passwordStrengthEntry.SetPasswordStrength(SelectedPassword);
        }

        /// <summary>
        /// Activating a row, for example by double-clicking, acts like pressing Select, but only
        /// when the Select button is shown.
        /// </summary>
        private void OnPasswordSelected(object sender, RowActivatedArgs args)
        {
            // Double click handle
            if (butSelect.Visible)
            {
                butSelect.Click();
            }
        }

        #endregion
        
        /// <summary>
        /// The row order must match the index logic used elsewhere: default at 0, then the
        /// complexity row when a complexity exists, then local templates, then shared templates.
        /// </summary>
        private void FillTemplateList()
        {
            templateStore.Clear();

            templateStore.AppendValues(BusinessResources.Template_Default, SelectedDefaultPasswordConfiguration);
            if (isPasswordComplexityFromConnection)
            {
                var passwordConfiguration = new PasswordConfiguration
                {
                    Name = BusinessResources.Template_PasswordComplexity
                };
                // The complexity row is rebuilt on every fill from the connection's rules, and its
                // mode is forced to SimpleRandomPassword.
                PasswordGeneratorHelper.SetSpecifiedSettings(complexity, passwordConfiguration);
                passwordConfiguration.Mode = PasswordGeneratorMode.SimpleRandomPassword;
                templateStore.AppendValues(passwordConfiguration.Name, passwordConfiguration);
            }

            foreach (var passwordConfigurationTemplate in OptionManager.Options.PasswordConfigurationTemplates)
            {
                templateStore.AppendValues(passwordConfigurationTemplate.Name, passwordConfigurationTemplate);
            }

            foreach (var passwordConfigurationTemplate in ConnectionManager.DataSourceSettings.PasswordConfigurationTemplates)
            {
                templateStore.AppendValues(passwordConfigurationTemplate.Name, passwordConfigurationTemplate);
            }

            cbTemplate.Active = 0;
        }

        private void GeneratePreviewPassword()
        {
            var generatedPasswords = new List<string>();

            // A non-empty pattern is recorded in the MRU list and the pattern view is refreshed.
            // The cast relies on Pattern mode always having a PasswordGeneratorPatternView.
            if (SelectedPasswordGeneratorMode == PasswordGeneratorMode.Pattern
                && !string.IsNullOrEmpty(SelectedPasswordConfiguration.Pattern))
            {
                OptionManager.Options.PasswordGenerator.AddMRUPattern(SelectedPasswordConfiguration.Pattern);
                ((PasswordGeneratorPatternView) currentModeView).LoadMruPatterns();
            }

            // Generation uses a snapshot of the current controls, leaving the stored
            // configurations untouched.
            var fakePasswordConfiguration = new PasswordConfiguration();
            SavePasswordConfigurationFromControls(fakePasswordConfiguration);

            // Applies to every mode, unlike the AdvancedSettings-only check in OnAddTemplate.
            if (fakePasswordConfiguration.RequiredChars > fakePasswordConfiguration.Length)
            {
                UIManager.ShowErrorMessage(MsgResources.PasswordLengthMustBeEqualOrGreaterThanTheAmountOfRequiredCharacters);
                return;
            }

            passwordStore.Clear();
            passwordStrengthEntry.SetPasswordStrength(string.Empty);
            txtViewKeyWords.Buffer.Clear();
            for (var i = 0; i < MAX_PREVIEW_PASSWORDS; i++)
            {
                string password;
                int google;
                int bad;
                {
                    bad = 0;
                    // In SSH mode, generation is retried while the estimated score is below 60, up
                    // to 6 attempts: bad runs from 1 to 6, and the loop exits once bad exceeds 5.
                    // The last attempt is kept even if it still scores low. Other modes set the
                    // score to 60, so they make a single attempt.
                    do
                    {
                        bad++;

                        password = PasswordGeneratorHelper.Generate(fakePasswordConfiguration);
                        if (fakePasswordConfiguration.Mode == PasswordGeneratorMode.SSH)
                        {
                            google = PasswordQualityHelper.EstimatePasswordWithGoogleMethod(password);
                        }
                        else
                        {
                            google = 60;
                        }

                    } while (google < 60 && bad <= 5);
                }

                // Empty passwords and exact matches in the forbidden list are not shown.
                if (!string.IsNullOrEmpty(password) &&
                    !PasswordQualityHelper.GetForbiddenPasswords().Any(forbiddenPassword => password == forbiddenPassword))
                {
                    generatedPasswords.Add(password);
                }
            }

            foreach (var password in generatedPasswords)
            {
                passwordStore.AppendValues(password);
            }
        }

        private void SavePasswordConfigurationFromControls(PasswordConfiguration passwordConfiguration)
        {
            currentModeView?.SaveToPasswordConfiguration(passwordConfiguration);
        }

        private void SetControlsFromPasswordConfiguration(PasswordConfiguration passwordConfiguration)
        {
            // Setting the mode may replace currentModeView, so the load on the next line targets
            // the new view.
            SelectedPasswordGeneratorMode = passwordConfiguration.Mode;
            currentModeView?.LoadPasswordConfigurationIntoView(passwordConfiguration);
        }

        private void SavePreviousDefaultPasswordConfiguration()
        {
            // Walks the mode rows to confirm the previous mode exists, then saves the controls
            // into its default configuration. Nothing is saved while a template is selected, but
            // the previous mode is always updated afterwards.
            if (modeStore.GetIterFirst(out var iter) && !isTemplate)
            {
                do
                {
                    if ((PasswordGeneratorMode) modeStore.GetValue(iter, 1) == previousPasswordGeneratorMode)
                    {
                        if (!defaultPasswordConfigurations.TryGetValue(
                            previousPasswordGeneratorMode,
                            out var previousDefaultPasswordConfiguration))
                        {
                            break;
                        }

                        SavePasswordConfigurationFromControls(previousDefaultPasswordConfiguration);
                        break;
                    }
                } while (modeStore.IterNext(ref iter));
            }

            previousPasswordGeneratorMode = SelectedPasswordGeneratorMode;
        }

        private void SetButRemoveTemplateSensitivity()
        {
            // Enabled only for a real template that is not the complexity row and not a forced
            // default. Shared templates additionally need data source access.
            butRemoveTemplate.Sensitive = isTemplate
                                          && SelectedTemplatePasswordConfiguration != null
                                          && SelectedTemplatePasswordConfiguration.Name !=
                                          BusinessResources.Template_PasswordComplexity
                                          && !ForceDefaultPasswordTemplate
                                          && (!SelectedTemplatePasswordConfiguration.IsShared || hasDataSourceAccess);
        }

        private void SaveDefaultPasswordConfigurationsToApplication()
        {
        }
    }
}
