/*
 * Modal GTK dialogs for setting a password, showing messages, logs and update notices, and editing
 * data-source settings, equivalent URLs, security questions and a login password. Each dialog has
 * a public constructor that creates a Gtk.Builder from a named UI resource and passes it to a
 * private constructor. That constructor hands the builder's native window handle to
 * BaseModalDialog, then autoconnects and translates the widgets. Button handlers mostly call
 * Respond with a Gtk.ResponseType and then Hide, so the caller learns the outcome from the
 * response. Results such as Password or EquivalentUrlItems are read from properties after the
 * dialog closes.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Gtk;
using Client.Windows.Smart;

namespace Client.Windows
{
    /// <summary>
    /// Asks for a password twice and shows a live strength rating. The caller reads Password after
    /// an Ok response. The "no password" button also answers Ok, but with both entries cleared, so
    /// an empty Password means the user chose to have no password.
    /// </summary>
    public class ManagePasswordWindow : BaseModalDialog
    {
#pragma warning disable 649
        // Widgets
        [Builder.ObjectAttribute] readonly Gtk.Entry txtPassword;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtReEnterPassword;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtPasswordStrength;
        [Builder.ObjectAttribute] readonly Gtk.Button butGenerate;
        [Builder.ObjectAttribute] readonly Gtk.Button butNoPassword;
        [Builder.ObjectAttribute] readonly Gtk.Button butCancel;
        [Builder.ObjectAttribute] readonly Gtk.Button butOk;
        [Builder.ObjectAttribute] readonly Gtk.Image imgPassword;
        [Builder.ObjectAttribute] readonly Gtk.Image imgGeneratePassword;
#pragma warning restore 649

        /// <summary>
        /// The builder is created once here so the private constructor can use it twice: for the
        /// handle passed to base, and for Autoconnect.
        /// </summary>
        public ManagePasswordWindow() : this(BuilderHelper.CreateBuilder("Windows.ManagePasswordWindow"))
        {
        }

        private ManagePasswordWindow(Gtk.Builder builder) : base(builder.GetObject("ManagePasswordWindow").Handle)
        {
            // Autoconnect fills the readonly [Builder.Object] fields and wires the On* handlers,
            // which is why warning 649 is suppressed above. The fields are null until this runs,
            // so every widget access must come after it.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.imgPassword.Pixbuf = (Gdk.Pixbuf)ImageResources.RibbonChangePasswordLarge;
            this.imgGeneratePassword.Pixbuf = (Gdk.Pixbuf)ImageResources.RibbonPasswordGeneratorSmall;
            // Passing -1 leaves the strength entry empty with no style class until the user types.
            SetPasswordStrength(-1);
        }

        public string Password
        {
            get
            {
                return this.txtPassword.Text;
            }
            // The setter is private so that only the generator button can fill the entry from
            // code.
            private set
            {
                this.txtPassword.Text = value;
            }
        }

        /// <summary>
        /// Skips all validation: it clears both entries and answers Ok.
        /// </summary>
        private void OnNoPassword(object sender, EventArgs args)
        {
            this.txtPassword.Text = string.Empty;
            this.txtReEnterPassword.Text = string.Empty;

            Respond(Gtk.ResponseType.Ok);
            Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(Gtk.ResponseType.Cancel);
            Hide();
        }

        /// <summary>
        /// The checks run in a fixed order. A blank or whitespace-only password returns silently
        /// and keeps the dialog open. Forbidden characters show an error that lists them. A
        /// confirmation mismatch shows a validation message. Only a password that passes all three
        /// gets the Ok response.
        /// </summary>
        private void OnOk(object sender, EventArgs args)
        {
            if (string.IsNullOrWhiteSpace(this.txtPassword.Text))
            {
                return;
            }

            if (!IsPasswordValid())
            {
                UIManager.ShowErrorMessage(string.Format(Daldevel.RemoteDesktopManager.Properties.MsgResources.ThePasswordContainsAnInvalidCharacter, Daldevel.RemoteDesktopManager.Business.DataSources.SQLiteConnectionDataSource.ForbiddenCharacters), null, null);
                return;
            }

            if (!IsPasswordMatch())
            {
                UIManager.ShowValidationMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.YourPasswordsDonTMatch);
                return;
            }

            Respond(Gtk.ResponseType.Ok);
            Hide();
        }

        private void OnGeneratePassword(object sender, EventArgs args)
        {
            // Only the first entry is filled, so the user must still type the generated value into
            // the confirmation entry before Ok passes the match check.
            this.Password = UIManager.ShowPasswordGenerator(true, null);
        }

        private bool IsPasswordValid()
        {
            return SQLiteConnectionDataSource.ValidatePassword(this.txtPassword.Text);
        }

        private bool IsPasswordMatch()
        {
            // The comparison is ordinal and case-sensitive; "Abc" and "abc" do not match.
            return string.Equals(this.txtPassword.Text, this.txtReEnterPassword.Text);
        }

        private void OnPasswordChange(object sender, EventArgs args)
        {
            // Default falls through to the zxcvbn estimator. A setting value not listed here
            // leaves the strength display unchanged.
            switch (DataSourceManager.DataSourceSettings.PasswordStrengthMethod)
            {
                case PasswordStrengthCalculator.Default:
                case PasswordStrengthCalculator.ZxcvbnMethod:
                    SetPasswordStrength(PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(Password));
                    break;

                case PasswordStrengthCalculator.GoogleMethod:
                    SetPasswordStrength(PasswordQualityHelper.EstimatePasswordWithGoogleMethod(Password));
                    break;
            }
        }

        /// <summary>
        /// Maps a score to a translated label and a CSS class, testing the bands in order. -1 and 2
        /// blank the text. 1 means "popular". Any other value up to 10, including 0 and negatives
        /// other than -1, is very weak. Then 11–30 weak, 31–50 good, 51–70 strong, 71–99 very
        /// strong and exactly 100 perfect. For example, 45 fails every test up to "&lt;= 50" and
        /// becomes Good with class passwordGood. Above 100 the classes are still cleared, but the
        /// old text stays.
        /// </summary>
        private void SetPasswordStrength(int strengthValue)
        {
            // Always remove existing classes
            this.txtPasswordStrength.StyleContext.ClearClasses();

            if (strengthValue == -1 || strengthValue == 2)
            {
                this.txtPasswordStrength.Text = string.Empty;
            }
            else if (strengthValue == 1)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_PopularPassword", LocalizationManager.UICulture);
                this.txtPasswordStrength.StyleContext.AddClass("passwordPopular");
            }
            else if (strengthValue <= 10)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryWeak", LocalizationManager.UICulture);
                this.txtPasswordStrength.StyleContext.AddClass("passwordVeryWeak");
            }
            else if (strengthValue <= 30)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Weak", LocalizationManager.UICulture);
                this.txtPasswordStrength.StyleContext.AddClass("passwordWeak");
            }
            else if (strengthValue <= 50)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Good", LocalizationManager.UICulture);
                this.txtPasswordStrength.StyleContext.AddClass("passwordGood");
            }
            else if (strengthValue <= 70)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Strong", LocalizationManager.UICulture);
                this.txtPasswordStrength.StyleContext.AddClass("passwordStrong");
            }
            else if (strengthValue < 100)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryStrong", LocalizationManager.UICulture);
                this.txtPasswordStrength.StyleContext.AddClass("passwordVeryStrong");
            }
            else if (strengthValue == 100)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Perfect", LocalizationManager.UICulture);
                this.txtPasswordStrength.StyleContext.AddClass("passwordPerfect");
            }
        }
    }

    /// <summary>
    /// Shows a message in a text view. Its Ok handler only hides the window and sets no response.
    /// </summary>
    public class SystemMessageWindow : BaseModalDialog
    {
#pragma warning disable 649
        // Widgets
        [Builder.ObjectAttribute] readonly Gtk.TextView txtMessage;
#pragma warning restore 649

        public SystemMessageWindow(string message) : this(message, BuilderHelper.CreateBuilder("Windows.SystemMessageWindow"))
        {
        }

        /// <summary>
        /// The message goes into the TextView's buffer instead of a label.
        /// </summary>
        private SystemMessageWindow(string message, Gtk.Builder builder) : base(builder.GetObject("SystemMessageWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.txtMessage.Buffer.Text = message;
        }

        private void OnOk(object sender, EventArgs args)
        {
            Hide();
        }
    }

    /// <summary>
    /// Hosts one settings page per stack child and saves them all when Ok is pressed.
    /// </summary>
    public class DataSourceSettingsWindow : BaseModalDialog
    {
#pragma warning disable 649
        [Builder.ObjectAttribute] readonly Gtk.Stack stack;
#pragma warning restore 649

        /// <summary>
        /// These constants are the stack child names given to AddTitled; the visible titles come
        /// from UIResources.
        /// </summary>
        private const string GENERAL = "general";
        private const string FAVORITES = "favorites";
        private const string VERSION_MANAGEMENT = "versionManagement";
        private const string PRIVATE_VAULT = "privateVault";

        public DataSourceSettingsWindow(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder("Windows.DataSourceSettingsWindow"))
        {
        }

        private DataSourceSettingsWindow(BaseConnectionDataSource dataSource, Gtk.Builder builder) : base(builder.GetObject("SystemSettingsDialog").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The order of AddTitled calls sets the page order: private vault first, then version
            // management.
            this.stack.AddTitled(new Client.Views.DataSourceSettings.PrivateVaultDataSourceSettingsView(dataSource), PRIVATE_VAULT, UIResources.gbPrivateVault);
            this.stack.AddTitled(new Client.Views.DataSourceSettings.VersionManagementDataSourceSettingsView(dataSource), VERSION_MANAGEMENT, UIResources.gbVersionManagement);
        }

        private void OnOk(object sender, EventArgs args)
        {
            foreach (Gtk.Widget w in this.stack.Children)
            {
                // Pages are saved in stack order, and the loop stops at the first failure. A child
                // that is not an ISettingPage counts as a failure because the null result becomes
                // false. Pages saved before the failure stay saved, pages after it are not saved,
                // and the dialog answers No.
                if (!((w as Interfaces.ISettingPage)?.Save() ?? false))
                {
                    Respond(Gtk.ResponseType.No);
                    Hide();
                    return;
                }
            }

            Respond(Gtk.ResponseType.Ok);
            Hide();
        }
    }
    
    /// <summary>
    /// Announces a new version and shows its history page in an embedded web view inside an
    /// expander. Skipping records the version so it is not offered again.
    /// </summary>
    public class UpdateAvailableWindow : BaseModalDialog
    {
#pragma warning disable 649
        [Builder.ObjectAttribute] readonly Gtk.Expander historyExpander;
#pragma warning restore 649

        private Version version;
        private Client.Controls.WebView webView;

        public UpdateAvailableWindow(Version version, string versionHistoryUrl) : this(version, versionHistoryUrl, BuilderHelper.CreateBuilder("Windows.UpdateAvailableWindow"))
        {
        }

        private UpdateAvailableWindow(Version version, string versionHistoryUrl, Gtk.Builder builder) : base(builder.GetObject("UpdateAvailableWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.version = version;

            // NewWebView returns a native pointer. The wrapper is built from that pointer and the
            // view taken from it. The 400-pixel height request gives the history a visible area
            // when the expander opens.
            var webViewPtr = Client.Controls.WebView.NewWebView();
            this.webView = new Client.Controls.WebView(webViewPtr, Client.Controls.WebView.webview_get_view(webViewPtr));
            this.webView.Open(versionHistoryUrl);
            this.webView.HeightRequest = 400;

            this.historyExpander.Add(this.webView);
            // The web view is added after the builder created the window, so ShowAll is needed to
            // make it visible.
            this.historyExpander.ShowAll();
        }

        private void OnSkip(object sender, EventArgs args)
        {
            // The version is stored as its string form, and the options are saved at once. Neither
            // this handler nor OnVisitWebsite calls Respond.
            OptionManager.Options.CheckForUpdateVersionToSkip = version.ToString();
            OptionManager.SaveOptions(false);
            Hide();
        }

        private void OnVisitWebsite(object sender, EventArgs args)
        {
            // Free-edition installs are sent to a different download page than other editions.
            TrackingManager.OpenUrl(RegistrationManager.IsFreeEdition ? ApplicationManager.Descriptor.WebSiteDownloadFree : ApplicationManager.Descriptor.WebSiteDownload);
            Hide();
        }
    }

    /// <summary>
    /// Shows log text read-only, with buttons to clear the log file, copy the text and open the
    /// file externally.
    /// </summary>
    public class ViewLogWindow : BaseModalDialog
    {
#pragma warning disable 649
        // Widgets
        [Builder.ObjectAttribute] readonly Gtk.Button btnClearLog;
        [Builder.ObjectAttribute] readonly Gtk.Button btnClose;
        [Builder.ObjectAttribute] readonly Gtk.Button btnCopy;
        [Builder.ObjectAttribute] readonly Gtk.Button btnOpen;
        [Builder.ObjectAttribute] readonly Gtk.TextView txtvLog;
#pragma warning restore 649

        /// <summary>
        /// fileName is used by clear and open. The text field holds the constructor text, which
        /// OnCopy copies instead of the buffer contents.
        /// </summary>
        readonly string fileName;
        readonly string text;

        public ViewLogWindow(string text, string fileName, bool scrollToEnd, bool canClear) : this(text, fileName, scrollToEnd, canClear, BuilderHelper.CreateBuilder("Windows.ViewLogWindow"))
        {
        }

        private ViewLogWindow(string text, string fileName, bool scrollToEnd, bool canClear, Gtk.Builder builder) : base(builder.GetObject("ViewLogWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.fileName = fileName;
            this.text = text;

            // The clear button is enabled only when the caller allows it.
            btnClearLog.Sensitive = canClear;
            txtvLog.Buffer.Text = text;

            if (scrollToEnd)
            {
                // Moves the insertion cursor to the end of the buffer when the caller asks to
                // start at the end.
                txtvLog.Buffer.PlaceCursor(txtvLog.Buffer.EndIter);
            }
        }

        private void OnClearLog(object sender, EventArgs args)
        {
            // If the file is missing, nothing changes, and the text stays in the view.
            if (!System.IO.File.Exists(fileName))
            {
                return;
            }

            System.IO.File.Delete(fileName);
            txtvLog.Buffer.Text = string.Empty;
        }

        private void OnClose(object sender, EventArgs args)
        {
            Respond(Gtk.ResponseType.Close);
            Hide();
        }

        private void OnCopy(object sender, EventArgs args)
        {
            ClipboardManager.SetText(text);
        }

        private void OnOpen(object sender, EventArgs e)
        {
            // Starts xdg-open on the log file and does not wait for it to finish.
            System.Diagnostics.Process cmd_is_available = new System.Diagnostics.Process();
            cmd_is_available.StartInfo.UseShellExecute = false;
            cmd_is_available.StartInfo.RedirectStandardOutput = true;
            cmd_is_available.StartInfo.FileName = "xdg-open";
            // Backslashes are doubled first, then quotes are escaped, and the result is wrapped in
            // quotes. For example, a"b\c becomes "a\"b\\c". A null fileName becomes "".
            cmd_is_available.StartInfo.Arguments = "\"" + (fileName ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            cmd_is_available.Start();
        }
    }

    /// <summary>
    /// Edits a list of equivalent URL items, one editor widget per item, in a flow box.
    /// </summary>
    public class EquivalentUrlsWindow : BaseModalDialog
    {
#pragma warning disable 649
        [Builder.ObjectAttribute] readonly Gtk.FlowBox fbUrls;
#pragma warning restore 649

        public EquivalentUrlsWindow(EquivalentUrlItem[] urlItems) : this(urlItems, BuilderHelper.CreateBuilder("Windows.EquivalentUrlsWindow"))
        {
        }

        private EquivalentUrlsWindow(EquivalentUrlItem[] urlItems, Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Each incoming item gets its own editor widget, in array order.
            urlItems.ForEach(item =>
            {
                this.fbUrls.Add(new EquivalentUrlSettingsItem(item));
            });
        }

        /// <summary>
        /// The array is rebuilt on every read by calling Save on each editor. Only editors whose
        /// Save returns true are included, so an invalid or new, unfilled editor is left out.
        /// </summary>
        public EquivalentUrlItem[] EquivalentUrlItems
        {
            get
            {
                var items = new List<EquivalentUrlItem>();

                foreach (Gtk.Widget widget in this.fbUrls.Children)
                {
                    if (widget is EquivalentUrlSettingsItem item && item.Save())
                    {
                        items.Add(item.EquivalentUrlItem);
                    }
                }

                return items.ToArray();
            }
        }

        /// <summary>
        /// Appends an empty editor. It appears in EquivalentUrlItems only once its Save succeeds.
        /// </summary>
        private void OnAdd(object sender, EventArgs args)
        {
            this.fbUrls.Add(new EquivalentUrlSettingsItem());
        }
    }

    /// <summary>
    /// Edits five security question and answer pairs stored on the connection's DataEntry.
    /// </summary>
    public class WebDataEntrySecurityQuestionsWindow : BaseModalDialog
    {
#pragma warning disable 649
        // Widgets
        [Builder.ObjectAttribute] readonly Gtk.Entry txtQuestion1;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtQuestion2;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtQuestion3;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtQuestion4;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtQuestion5;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtAnswer1;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtAnswer2;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtAnswer3;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtAnswer4;
        [Builder.ObjectAttribute] readonly Gtk.Entry txtAnswer5;
#pragma warning restore 649

        private readonly Connection connection;

        public WebDataEntrySecurityQuestionsWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Windows.WebDataEntrySecurityQuestionsWindow"))
        {
        }

        private WebDataEntrySecurityQuestionsWindow(Connection connection, Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            // Each answer entry gets a visibility toggle bound to its builder button by handle.
            // The connection is handed to each toggle. The toggle objects are not kept in fields.
            new PasswordVisibilityButton(builder.GetObject("butView1").Handle, txtAnswer1)
            {
                Connection = this.connection
            };
            new PasswordVisibilityButton(builder.GetObject("butView2").Handle, txtAnswer2)
            {
                Connection = this.connection
            };
            new PasswordVisibilityButton(builder.GetObject("butView3").Handle, txtAnswer3)
            {
                Connection = this.connection
            };
            new PasswordVisibilityButton(builder.GetObject("butView4").Handle, txtAnswer4)
            {
                Connection = this.connection
            };
            new PasswordVisibilityButton(builder.GetObject("butView5").Handle, txtAnswer5)
            {
                Connection = this.connection
            };

            // Loads the five questions and five answers from DataEntry into the entries.
            txtQuestion1.Text = connection.DataEntry.SecurityQuestion1;
            txtQuestion2.Text = connection.DataEntry.SecurityQuestion2;
            txtQuestion3.Text = connection.DataEntry.SecurityQuestion3;
            txtQuestion4.Text = connection.DataEntry.SecurityQuestion4;
            txtQuestion5.Text = connection.DataEntry.SecurityQuestion5;

            txtAnswer1.Text = connection.DataEntry.SecurityAnswer1;
            txtAnswer2.Text = connection.DataEntry.SecurityAnswer2;
            txtAnswer3.Text = connection.DataEntry.SecurityAnswer3;
            txtAnswer4.Text = connection.DataEntry.SecurityAnswer4;
            txtAnswer5.Text = connection.DataEntry.SecurityAnswer5;
        }

        /// <summary>
        /// Writes all ten entries back to DataEntry without validation, so an empty entry
        /// overwrites the stored value. This handler calls neither Respond nor Hide.
        /// </summary>
        private void OnOk(object sender, EventArgs args)
        {
            connection.DataEntry.SecurityQuestion1 = txtQuestion1.Text;
            connection.DataEntry.SecurityQuestion2 = txtQuestion2.Text;
            connection.DataEntry.SecurityQuestion3 = txtQuestion3.Text;
            connection.DataEntry.SecurityQuestion4 = txtQuestion4.Text;
            connection.DataEntry.SecurityQuestion5 = txtQuestion5.Text;

            connection.DataEntry.SecurityAnswer1 = txtAnswer1.Text;
            connection.DataEntry.SecurityAnswer2 = txtAnswer2.Text;
            connection.DataEntry.SecurityAnswer3 = txtAnswer3.Text;
            connection.DataEntry.SecurityAnswer4 = txtAnswer4.Text;
            connection.DataEntry.SecurityAnswer5 = txtAnswer5.Text;
        }
    }

    /// <summary>
    /// Message dialog with Yes, No and Cancel buttons and optional replacement captions. Each
    /// button answers with its matching ResponseType and hides the dialog.
    /// </summary>
    public class YesNoCancelMessageDialog : BaseModalDialog
    {
#pragma warning disable 649
        // Widgets
        [Builder.ObjectAttribute] readonly Gtk.Button butYes;
        [Builder.ObjectAttribute] readonly Gtk.Button butNo;
        [Builder.ObjectAttribute] readonly Gtk.Button butCancel;

        [Builder.ObjectAttribute] readonly Gtk.Image imgDialog;
        [Builder.ObjectAttribute] readonly Gtk.Label lblMessage;
        [Builder.ObjectAttribute] readonly Gtk.Label lblInformative;
#pragma warning restore 649

        public YesNoCancelMessageDialog(Daldevel.Drawing.Image image, string message, string yesText, string noText, string cancelText, string informativeText) : this(image, message, yesText, noText, cancelText, informativeText, BuilderHelper.CreateBuilder("Windows.YesNoCancelMessageDialog"))
        {
        }

        /// <summary>
        /// Passing null captions keeps the builder's default button labels. The empty informative
        /// text keeps the informative label hidden.
        /// </summary>
        public YesNoCancelMessageDialog(Daldevel.Drawing.Image image, string message) : this(image, message, null, null, null, string.Empty, BuilderHelper.CreateBuilder("Windows.YesNoCancelMessageDialog"))
        {
        }

        private YesNoCancelMessageDialog(Daldevel.Drawing.Image image, string message, string yesText, string noText, string cancelText, string informativeText, Gtk.Builder builder) : base(builder.GetObject("YesNoCancelMessageDialog").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // With a null image, the image defined in the UI file is kept.
            if (image != null)
            {
                this.imgDialog.Pixbuf = (Gdk.Pixbuf)image;
            }

            this.lblMessage.Text = message;

            // The informative label is made visible only for non-empty text. Otherwise its
            // visibility from the UI file is left alone.
            if (!string.IsNullOrEmpty(informativeText))
            {
                this.lblInformative.Visible = true;
                this.lblInformative.Text = informativeText;
            }

            // Only null keeps the default caption; an empty string gives the button an empty
            // label.
            if (!(yesText is null))
                this.butYes.Label = yesText;

            if (!(noText is null))
                this.butNo.Label = noText;

            if (!(cancelText is null))
                this.butCancel.Label = cancelText;
        }

        private void OnYes(object sender, EventArgs args)
        {
            Respond(Gtk.ResponseType.Yes);
            Hide();
        }

        private void OnNo(object sender, EventArgs args)
        {
            Respond(Gtk.ResponseType.No);
            Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(Gtk.ResponseType.Cancel);
            Hide();
        }
    }

    /// <summary>
    /// Login dialog that only collects a password. It defines no handlers here, and the caller
    /// reads Password.
    /// </summary>
    public class ZohoLoginWindow : BaseModalDialog
    {
#pragma warning disable 649
        // Widgets
        [Builder.ObjectAttribute] readonly Gtk.Entry txtPassword;
#pragma warning restore 649

        public ZohoLoginWindow() : this(BuilderHelper.CreateBuilder("Windows.ZohoLoginWindow"))
        {
        }

        private ZohoLoginWindow(Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        public string Password
        {
            get
            {
                return this.txtPassword.Text;
            }
        }
    }
}
