/*
 * A GTK settings page that edits how a connection resolves its credentials from a password server:
 * the server URL and port, the API mode (API key or Windows-integrated login), the login details,
 * and the chosen password list and password. The constructor binds the builder widgets and then
 * calls LoadSettings, which copies connection.Credentials into the widgets and into the cached
 * list and password fields. Button handlers validate the input first. They then open a selection
 * dialog or query a PasswordstateReader built from the unsaved Credentials snapshot, and they pass
 * the results through SetPasswordList or SetPassword, which keep the ids, names, image and text
 * boxes in step. Save writes everything back, and an ID of -1 means nothing is selected.
 */
using System;
using System.Collections.Generic;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using Image = Gtk.Image;
using Widget = Gtk.Widget;
using WebBrowserService = Daldevel.RemoteDesktopManager.Kernel.WebBrowserService;
using Client.Windows.Select;
using Client.Views.Controls;
using Client.Helpers;
using Client.Interfaces;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// The base constructor wraps the builder's MainWidget handle, so this Grid is the page loaded
    /// from the UI definition, and the attribute ties it to the given descriptor type.
    /// </summary>
    [EditorForTypeDescriptorAttribute(typeof(PasswordstateCredentialResolverConnectionTypeDescriptor))]
    public class PasswordStateCredentialSettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// This is the model column that holds the PasswordStateApiMode value in the combo filled
        /// by EnumHelper.PopulateLocalized, and every read of the selected mode casts this column.
        /// </summary>
        private const int COLUMN_APIMODE_VALUE = 1;

        /// <summary>
        /// The Builder.Object fields are null until builder.Autoconnect runs in the constructor.
        /// </summary>
        [Builder.Object] private readonly Button butRefreshPassword;
        [Builder.Object] private readonly Button butSelectPassword;
        [Builder.Object] private readonly Button butSelectPasswordList;
        [Builder.Object] private readonly Button butRefreshPasswordList;
        [Builder.Object] private readonly ComboBox cbAPIMode;
        [Builder.Object] private readonly CheckButton chkUseMyAccount;
        [Builder.Object] private readonly CheckButton chkUseDefaultCreds;
        [Builder.Object] private readonly CheckButton chkAlwaysPromptList;
        [Builder.Object] private readonly Entry txtWindowsPassword;
        [Builder.Object] private readonly Entry txtWebURL;
        [Builder.Object] private readonly Entry txtAPIKey;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtPasswordList;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Grid gridAPIKey;
        [Builder.Object] private readonly Grid gridIntegrated;
        [Builder.Object] private readonly Image imgPasswordList;
        [Builder.Object] private readonly SizeGroup groupWinLogon;
        [Builder.Object] private readonly SizeGroup groupAPIKey;
        [Builder.Object] private readonly SizeGroup groupMyAccount;
        [Builder.Object] private readonly SpinButton sbPort;
        [Builder.Object] private readonly Stack stackAPIMode;

        /// <summary>
        /// This connection is edited in place: Save and SetPasswordList write into its Credentials.
        /// </summary>
        private readonly Connection connection;

        private Core.Graphics.IImage passwordListImage;
        /// <summary>
        /// This snapshot is the cache key for VerifyIsPasswordListKey; its API key, URL and port
        /// are compared with the current widgets.
        /// </summary>
        private CredentialsConnection lastKeyCheckCredential;
        private string passwordstatePasswordListName;
        /// <summary>
        /// An ID of -1 means no list is chosen, and the ID is changed only by LoadSettings,
        /// SetPasswordList and the clear handler.
        /// </summary>
        private int passwordstatePasswordListID;
        private string passwordstatePasswordName;
        /// <summary>
        /// An ID of -1 means no password is chosen, and SetPasswordList resets it whenever the list
        /// changes.
        /// </summary>
        private int passwordstatePasswordID;

        /// <summary>
        /// This is the chosen list's custom image as a string, taken from the connection or from
        /// the list picked in the dialog and written back on Save.
        /// </summary>
        private string Base64Image { get; set; }

        /// <summary>
        /// Builds a new CredentialsConnection from the current, unsaved widget values so that
        /// dialogs and readers query with the user's edits, without touching connection; it returns
        /// null when no API mode is selected.
        /// </summary>
        private CredentialsConnection Credentials
        {
            get
            {
                CredentialsConnection temp = new CredentialsConnection();
                TreeIter iter;
                if (!this.cbAPIMode.GetActiveIter(out iter))
                {
                    return null;
                }

                temp.PasswordstateAPIMode = (PasswordStateApiMode)cbAPIMode.Model.GetValue(iter, COLUMN_APIMODE_VALUE);
                temp.PasswordstatePort = sbPort.ValueAsInt;
                temp.PasswordstateWebUrl = txtWebURL.Text;
                temp.PasswordstateAPIKey = txtAPIKey.Text;
                temp.PasswordstateUsername = txtUsername.Text;
                temp.PasswordstateDomain = txtDomain.Text;
                temp.PasswordstatePassword = txtWindowsPassword.Text;
                temp.PasswordstatePasswordListName = passwordstatePasswordListName;
                temp.PasswordstatePasswordListID = passwordstatePasswordListID;
                temp.PasswordstatePasswordName = passwordstatePasswordName;
                temp.PasswordstatePasswordID = passwordstatePasswordID;
                // When prompting is on, the names are sent empty; otherwise they come from the
                // text boxes, replacing the cached names assigned just above.
                temp.PasswordstatePasswordListName = !chkAlwaysPromptList.Active ? txtPasswordList.Text : string.Empty;
                temp.PasswordstatePasswordName = !chkAlwaysPromptList.Active ? txtPassword.Text : string.Empty;
                temp.PasswordStateUseDefaultCredentials = chkUseDefaultCreds.Active;
                temp.PasswordstateUseMyAccountSettings = chkUseMyAccount.Active;
                temp.PromptForCredential = chkAlwaysPromptList.Active;

                return temp;
            }
        }

        public PasswordStateCredentialSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.PasswordStateCredentialSettingsView"))
        {
        }

        /// <summary>
        /// Holds the result of the last key check; it starts true and is set back to true whenever
        /// the check throws.
        /// </summary>
        private bool lastKeyCheckValue = true;

        private PasswordStateCredentialSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect must run first, because Translate, the visibility button and
            // LoadSettings all use the bound fields.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // Wires the show/hide button to the Windows password entry.
            var passwordVisibility = new PasswordVisibilityButton(builder.GetObject("butWindowsPassword").Handle, txtWindowsPassword.Handle)
            {
                Connection = this.connection
            };

            LoadSettings();
        }

        /// <summary>
        /// Joins the URL text and the port with a colon, so "server" with port 9119 gives
        /// "server:9119"; the TryCreate result is not used.
        /// </summary>
        private string Url
        {
            get
            {
                try
                {
                    var url = $"{txtWebURL.Text}:{sbPort.ValueAsInt}";
                    Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var _);
                    return url;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns false and leaves the connection unchanged when validation fails or no API mode
        /// is active; otherwise it copies the widgets and the cached selection into
        /// connection.Credentials.
        /// </summary>
        public bool Save()
        {
            if (!ValidateSettings())
            {
                return false;
            }

            TreeIter iter;

            if (!cbAPIMode.GetActiveIter(out iter))
            {
                return false;
            }
            connection.Credentials.PasswordstateAPIMode = (PasswordStateApiMode)cbAPIMode.Model.GetValue(iter, COLUMN_APIMODE_VALUE);
            connection.Credentials.PasswordstatePort = sbPort.ValueAsInt;
            connection.Credentials.PasswordstateWebUrl = txtWebURL.Text;
            connection.Credentials.PasswordstateAPIKey = txtAPIKey.Text;
            connection.Credentials.PasswordstateUsername = txtUsername.Text;
            connection.Credentials.PasswordstateDomain = txtDomain.Text;
            connection.Credentials.PasswordstatePassword = txtWindowsPassword.Text;
            // With prompting on, the cached selection and the text boxes are cleared first, so the
            // stored IDs become -1 and the names become empty.
            if (chkAlwaysPromptList.Active)
            {
                SetPassword(null);
                SetPasswordList(null);
            }
            connection.Credentials.PasswordstatePasswordListName = !chkAlwaysPromptList.Active ? txtPasswordList.Text : string.Empty;
            connection.Credentials.PasswordstatePasswordName = !chkAlwaysPromptList.Active ? txtPassword.Text : string.Empty;
            connection.Credentials.PasswordStateUseDefaultCredentials = chkUseDefaultCreds.Active;
            connection.Credentials.PasswordstateUseMyAccountSettings = chkUseMyAccount.Active;
            connection.Credentials.PromptForCredential = chkAlwaysPromptList.Active;
            // These assignments run last, so the stored names are the cached values last set by
            // SetPasswordList, SetPassword or LoadSettings.
            connection.Credentials.PasswordstatePasswordListName = passwordstatePasswordListName;
            connection.Credentials.PasswordstatePasswordListID = passwordstatePasswordListID;
            connection.Credentials.PasswordstatePasswordName = passwordstatePasswordName;
            connection.Credentials.PasswordstatePasswordID = passwordstatePasswordID;
            connection.Credentials.PasswordstatePasswordListCustomImage = Base64Image;

            return true;
        }

        private void LoadSettings()
        {
            sbPort.Value = connection.Credentials.PasswordstatePort;
            txtWebURL.Text = connection.Credentials.PasswordstateWebUrl;
            txtAPIKey.Text = connection.Credentials.PasswordstateAPIKey;
            txtUsername.Text = connection.Credentials.PasswordstateUsername;
            txtDomain.Text = connection.Credentials.PasswordstateDomain;
            txtWindowsPassword.Text = connection.Credentials.PasswordstatePassword;
            txtPasswordList.Text = connection.Credentials.PasswordstatePasswordListName;
            txtPassword.Text = connection.Credentials.PasswordstatePasswordName;
            chkUseDefaultCreds.Active = connection.Credentials.PasswordStateUseDefaultCredentials;
            chkUseMyAccount.Active = connection.Credentials.PasswordstateUseMyAccountSettings;
            chkAlwaysPromptList.Active = connection.Credentials.PromptForCredential;
            passwordstatePasswordListName = connection.Credentials.PasswordstatePasswordListName;
            passwordstatePasswordListID = connection.Credentials.PasswordstatePasswordListID;
            passwordstatePasswordName = connection.Credentials.PasswordstatePasswordName;
            passwordstatePasswordID = connection.Credentials.PasswordstatePasswordID;
            Base64Image = connection.Credentials.PasswordstatePasswordListCustomImage;

            // A stored list ID of -1 hides the image; any other ID decodes the stored image string
            // for display.
            if (connection.Credentials.PasswordstatePasswordListID == -1)
            {
                passwordListImage = null;
                imgPasswordList.Visible = false;
            }
            else
            {
                passwordListImage = RDMPasswordList.ConvertImage(connection.Credentials.PasswordstatePasswordListCustomImage);
                imgPasswordList.Pixbuf = passwordListImage.ToPixbuf();
                imgPasswordList.Visible = true;
            }

            // Fills the combo with the localized enum values and activates the one equal to the
            // stored mode.
            EnumHelper.PopulateLocalized<PasswordStateApiMode>(cbAPIMode, value => value == connection.Credentials.PasswordstateAPIMode);
        }

        private void OnShowPasswordGenerator(object sender, EventArgs args)
        {
            // A null result, such as a cancelled generator, keeps the current text.
            txtWindowsPassword.Text = UIManager.ShowPasswordGenerator(true) ?? txtWindowsPassword.Text;
        }

        /// <summary>
        /// A null password or a password ID of -1 clears the selection; otherwise the ID is kept
        /// and the password's ToString becomes both the cached name and the text shown.
        /// </summary>
        private void SetPassword(RDMPassword password)
        {
            if (password == null || password.PasswordID == -1)
            {
                passwordstatePasswordID = -1;
                passwordstatePasswordName = string.Empty;
                txtPassword.Text = string.Empty;
            }
            else
            {
                passwordstatePasswordID = password.PasswordID;
                passwordstatePasswordName = password.ToString();
                txtPassword.Text = password.ToString();
            }
        }

        /// <summary>
        /// Passing null clears both the list and the password selection and hides the image.
        /// </summary>
        private void SetPasswordList(RDMPasswordList passwordList)
        {
            if (passwordList == null)
            {
                passwordstatePasswordListID = -1;
                passwordstatePasswordListName = string.Empty;
                passwordListImage = null;
                passwordstatePasswordID = -1;
                passwordstatePasswordName = string.Empty;
                txtPasswordList.Text = string.Empty;
                imgPasswordList.Pixbuf = null;
                imgPasswordList.Visible = false;
            }
            else
            {
                // The password is kept only when the same list comes back: a cached ID of 12 with
                // a new list of 12 keeps it, while a new list of 15 or -1 clears it.
                if (passwordstatePasswordListID != passwordList.PasswordListID || passwordList.PasswordListID == -1)
                {
                    passwordstatePasswordID = -1;
                    passwordstatePasswordName = string.Empty;
                }

                // The list fields are reset before applying the new list, so a list with ID -1
                // leaves the cached ID at -1 and the name empty.
                passwordstatePasswordListID = -1;
                passwordstatePasswordListName = string.Empty;
                passwordListImage = null;

                if (passwordList.PasswordListID != -1)
                {
                    passwordstatePasswordListID = passwordList.PasswordListID;
                    passwordstatePasswordListName = passwordList.ToString();
                    // The image string is also written straight into connection.Credentials here,
                    // before any Save.
                    connection.Credentials.PasswordstatePasswordListCustomImage = passwordList.CustomImage;
                    Base64Image = passwordList.CustomImage;
                    passwordListImage = passwordList.Image;
                    txtPasswordList.Text = passwordList.ToString();
                    imgPasswordList.Pixbuf = passwordListImage.ToPixbuf();
                    imgPasswordList.Visible = true;
                }
            }
        }

        /// <summary>
        /// Asks the server whether the API key is a password-list key. The answer is cached for the
        /// last key, URL and port checked, so repeating the check with the same values makes no new
        /// request.
        /// </summary>
        private bool VerifyIsPasswordListKey()
        {
            try
            {
                if (lastKeyCheckCredential != null && lastKeyCheckCredential.PasswordstateAPIKey == txtAPIKey.Text && lastKeyCheckCredential.PasswordstateWebUrl == txtWebURL.Text && lastKeyCheckCredential.PasswordstatePort == sbPort.ValueAsInt)
                {
                    return lastKeyCheckValue;
                }

                // The snapshot is stored before the request, so if the request throws, later
                // checks with the same values return the true set in the catch block.
                lastKeyCheckCredential = Credentials;
                var reader = new PasswordstateReader(lastKeyCheckCredential);
                var type = reader.GetRDMAPIKeyType();
                lastKeyCheckValue = type.IsPasswordListKey;
                return lastKeyCheckValue;
            }
            catch
            {
                lastKeyCheckValue = true;
                return true;
            }
        }

        /// <summary>
        /// Opens the authentication help under the server URL, for example
        /// "server:9119/api/#Authentication".
        /// </summary>
        private void OnButApiKeyHelp(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(Url))
            {
                return;
            }
            WebBrowserService.OpenBrowser(Url + "/api/#Authentication");
        }

        /// <summary>
        /// Runs a modal list picker with the unsaved credentials. Reject clears the list, Ok
        /// applies the picked list, and any other response leaves it unchanged; the dialog is
        /// destroyed on every path.
        /// </summary>
        private void OnButBrowsePasswordLists(object sender, EventArgs args)
        {
            if (!ValidateSettings())
            {
                return;
            }

            var dialog = new SelectPasswordstatePasswordListEntryWindow(Credentials);
            var res = (ResponseType)dialog.Run();
            if (res == ResponseType.Reject)
            {
                SetPasswordList(null);
            }
            else if (res == ResponseType.Ok)
            {
                this.SetPasswordList(dialog.CurrentPasswordList);
            }

            dialog.Destroy();
        }

        /// <summary>
        /// Mirrors the list picker for a single password, applying the result through SetPassword.
        /// </summary>
        private void butBrowsePasswordsClick(object sender, EventArgs args)
        {
            if (!ValidateSettings())
            {
                return;
            }

            var dialog = new SelectPasswordstatePasswordEntryWindow(Credentials);
            var res = (ResponseType)dialog.Run();
            if (res == ResponseType.Reject)
            {
                SetPassword(null);
            }
            else if (res == ResponseType.Ok)
            {
                SetPassword(dialog.CurrentPassword);
            }

            dialog.Destroy();
        }

        private void OnPromptWithListChanged(object sender, EventArgs args)
        {
            // While prompting at connect time, the fixed selection widgets are disabled.
            txtPassword.Sensitive = txtPasswordList.Sensitive = butRefreshPassword.Sensitive = butRefreshPasswordList.Sensitive = butSelectPassword.Sensitive = butSelectPasswordList.Sensitive = !chkAlwaysPromptList.Active;
        }

        /// <summary>
        /// The server URL is always required, and the API key only when the active mode is ApiKey;
        /// with no active mode the key check is skipped. Only the first failure is shown.
        /// </summary>
        private bool ValidateSettings()
        {
            if (string.IsNullOrEmpty(txtWebURL.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return false;
            }

            TreeIter iter;
            if (string.IsNullOrEmpty(txtAPIKey.Text) && this.cbAPIMode.GetActiveIter(out iter) && (PasswordStateApiMode)cbAPIMode.Model.GetValue(iter, COLUMN_APIMODE_VALUE) == PasswordStateApiMode.ApiKey)
            {
                UIService.ShowErrorMessage(MsgResources.PasswordstateApiKeyIsRequired);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing while prompting; otherwise it resets only the cached password fields.
        /// </summary>
        private void OnButClearPassword(object sender, EventArgs args)
        {
            if (chkAlwaysPromptList.Active)
            {
                return;
            }

            passwordstatePasswordName = string.Empty;
            passwordstatePasswordID = -1;
        }

        private void OnButClearPasswordList(object sender, EventArgs args)
        {
            // VerifyIsPasswordListKey is evaluated first, so the server may be queried even when
            // prompting is on, and a list-key answer or a failed check leaves the selection as it
            // is.
            if (VerifyIsPasswordListKey() || chkAlwaysPromptList.Active)
            {
                return;
            }

            passwordstatePasswordListName = string.Empty;
            passwordstatePasswordListID = -1;
            passwordstatePasswordName = string.Empty;
            passwordstatePasswordID = -1;
        }

        private void OnButOpenWebsite(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(Url))
            {
                return;
            }
            WebBrowserService.OpenBrowser(Url);
        }

        /// <summary>
        /// Reloads the list by its cached ID; if the returned list has a different ID,
        /// SetPasswordList also drops the password.
        /// </summary>
        private void OnButRefreshPasswordLists(object sender, EventArgs args)
        {
            if (!ValidateSettings())
            {
                return;
            }

            var reader = new PasswordstateReader(Credentials);
            SetPasswordList(reader.GetPasswordList(passwordstatePasswordListID));
        }

        /// <summary>
        /// Reloads the password by its cached ID and applies it through SetPassword, so a null
        /// result or an ID of -1 clears it.
        /// </summary>
        private void OnButRefreshPasswords(object sender, EventArgs args)
        {
            if (!ValidateSettings())
            {
                return;
            }

            var reader = new PasswordstateReader(Credentials);
            SetPassword(reader.GetPassword(passwordstatePasswordID));
        }

        /// <summary>
        /// Shows a success message, or the reader's last error; when validation fails without an
        /// error, nothing is shown.
        /// </summary>
        private void OnButValidate(object sender, EventArgs args)
        {
            if (!ValidateSettings())
            {
                return;
            }

            var reader = new PasswordstateReader(Credentials);
            if (reader.Validate())
            {
                UIService.ShowMessage(MsgResources.ValidationSuccessful);
            }
            else if (reader.LastError != null)
            {
                UIService.ShowErrorMessage(reader.LastError.Message);
            }
        }

        private void OnMyAccountToggle(object sender, EventArgs args)
        {
            foreach (Widget widget in groupMyAccount.Widgets)
            {
                // A widget is enabled only when neither the default-credentials box nor the
                // my-account box is checked.
                widget.Sensitive = !chkUseDefaultCreds.Active && !chkUseMyAccount.Active;
            }
        }

        /// <summary>
        /// Switches between the Windows-integrated and API-key widgets. The stack child names come
        /// from nameof on the grid fields, so the builder ids must equal those field names.
        /// </summary>
        private void OnAPIModeChanged(object sender, EventArgs args)
        {
            TreeIter iter;
            if (!this.cbAPIMode.GetActiveIter(out iter))
            {
                return;
            }

            var isWinLogon = (PasswordStateApiMode)cbAPIMode.Model.GetValue(iter, COLUMN_APIMODE_VALUE) == PasswordStateApiMode.WindowsIntegrated;

            groupWinLogon.Widgets.ForEach(widget => widget.Visible = isWinLogon);
            groupAPIKey.Widgets.ForEach(widget => widget.Visible = !isWinLogon);
            stackAPIMode.SetVisibleChildFull(isWinLogon ? nameof(gridIntegrated) : nameof(gridAPIKey), StackTransitionType.None);
        }
    }
}
