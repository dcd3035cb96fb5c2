/*
 * Edits the HTML element identifiers that auto-fill uses to find a login form, with a default set
 * and a mobile set, and can discover them by loading the page in an embedded WebView. The
 * constructor copies the connection's Web identifiers into the entries, and Save copies them back.
 * Discovery runs as a chain: OnDiscover opens Url, and each finished load restarts a 500 ms timer.
 * The tick then asks the page for its outer HTML on the GTK thread, and JsReadyHandler passes that
 * markup to Discover, which fills the default-set fields. The hasDiscovered flag makes only the
 * first settled load after each OnDiscover get analysed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gtk;
using Timer = System.Timers.Timer;
using Action = System.Action;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

using HtmlAgilityPack;

using Client.Interfaces;
using Client.Helpers;
using Client.Controls;

namespace Client.Views.Connections.ConnectionSettings
{
    public class WebBrowserAuthenticationControlIDView : Grid, ISettingPage
    {
        // ReSharper disable UnusedMember.Local
        private const int PROFILE_COLUMN_VALUE = 1;
        // ReSharper restore UnusedMember.Local

        #pragma warning disable CS0649

        [Builder.Object]
        private readonly Button butDiscover;

        [Builder.Object]
        private readonly ComboBox cbProfile;

        [Builder.Object]
        private readonly ComboBox cbSubmitID;

        [Builder.Object]
        private readonly ComboBox cbSubmitIDMobile;

        [Builder.Object]
        private readonly Stack stkDomain;

        [Builder.Object]
        private readonly Stack stkForm;

        [Builder.Object]
        private readonly Stack stkLoginButton;

        [Builder.Object]
        private readonly Stack stkOTP;

        [Builder.Object]
        private readonly Stack stkPassword;

        [Builder.Object]
        private readonly Stack stkUsername;

        [Builder.Object]
        private readonly Entry txtDomainID;

        [Builder.Object]
        private readonly Entry txtDomainIDMobile;

        [Builder.Object]
        private readonly Entry txtFormID;

        [Builder.Object]
        private readonly Entry txtFormIDMobile;

        [Builder.Object]
        private readonly Entry txtOTPID;

        [Builder.Object]
        private readonly Entry txtOTPIDMobile;

        [Builder.Object]
        private readonly Entry txtPasswordID;

        [Builder.Object]
        private readonly Entry txtPasswordIDMobile;

        [Builder.Object]
        private readonly Entry txtUsernameID;

        [Builder.Object]
        private readonly Entry txtUsernameIDMobile;

        #pragma warning restore CS0649

        /// <summary>
        /// Connection whose Web settings are read in the constructor and written by Save; it is
        /// also used for variable replacement in the discovery URL.
        /// </summary>
        private readonly Connection connection;
        /// <summary>
        /// Embedded browser used only for discovery; its load and script-result callbacks drive the
        /// timer and Discover.
        /// </summary>
        private readonly WebView webView;

        /// <summary>
        /// Set by the timer tick so that later load-finished events don't restart analysis;
        /// OnDiscover clears it again.
        /// </summary>
        private bool hasDiscovered;

        public WebBrowserAuthenticationControlIDView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.WebBrowserAuthenticationControlIDView")) { }

        /// <summary>
        /// Debounce timer: each finished load restarts it, so the HTML is read only after 500 ms
        /// pass with no further finished load.
        /// </summary>
        private readonly Timer webTimer = new Timer();

        private WebBrowserAuthenticationControlIDView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect binds the Builder.Object fields and signal handlers, so it must run
            // before any field below is touched.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // First Panel
            Url = connection.WebBrowserUrl;

            txtFormID.Text = connection.Web.FormId;
            txtUsernameID.Text = connection.Web.UserNameControlId;
            txtDomainID.Text = connection.Web.DomainControlId;
            txtPasswordID.Text = connection.Web.PasswordControlId;
            txtOTPID.Text = connection.Web.OTPControlId;
            cbSubmitID.Entry.Text = connection.Web.SubmitControlId;

            // Second panel
            txtFormIDMobile.Text = connection.Web.MobileFormId;
            txtUsernameIDMobile.Text = connection.Web.MobileUserNameControlId;
            txtDomainIDMobile.Text = connection.Web.MobileDomainControlId;
            txtPasswordIDMobile.Text = connection.Web.MobilePasswordControlId;
            txtOTPIDMobile.Text = connection.Web.MobileOTPControlId;
            cbSubmitIDMobile.Entry.Text = connection.Web.MobileSubmitControlId;

            var webViewPointer = WebView.NewWebView();
            
            webView = new WebView(webViewPointer, WebView.webview_get_view(webViewPointer));

            // Both callbacks must be attached before OnDiscover opens a page, or a finished load
            // would never start the timer and no result would reach Discover.
            webView.OnLoadChanged += new WebView.LoadChangedHandler(LoadChangedHandler);
            webView.OnJsReadyHandler += new WebView.JsReadyHandler(JsReadyHandler);

            // Profile
            cbProfile.PopulateLocalized<WebBrowserHtmlProfile>(value => value == WebBrowserHtmlProfile.None);

            // Interval in milliseconds between the last finished load and reading the page HTML.
            webTimer.Interval = 500;
            webTimer.Elapsed += WebTimer_Tick;
        }

        public string Url { get; set; }

        /// <summary>
        /// Profile chosen in cbProfile; with no active row it reads as None, which selects the
        /// default field set in OnAutomatic and OnProfileChanged.
        /// </summary>
        private WebBrowserHtmlProfile Profile
        {
            get
            {
                if (!cbProfile.GetActiveIter(out var iter))
                {
                    return WebBrowserHtmlProfile.None;
                }
                return (WebBrowserHtmlProfile)cbProfile.Model.GetValue(iter, PROFILE_COLUMN_VALUE);
            }
        }

        /// <summary>
        /// Copies both field sets back into connection.Web as typed, with no checks, so it always
        /// returns true and never stops the parent page's Save.
        /// </summary>
        public bool Save()
        {
            connection.Web.FormId = txtFormID.Text;
            connection.Web.UserNameControlId = txtUsernameID.Text;
            connection.Web.DomainControlId = txtDomainID.Text;
            connection.Web.PasswordControlId = txtPasswordID.Text;
            connection.Web.OTPControlId = txtOTPID.Text;
            connection.Web.SubmitControlId = cbSubmitID.Entry.Text;

            connection.Web.MobileFormId = txtFormIDMobile.Text;
            connection.Web.MobileUserNameControlId = txtUsernameIDMobile.Text;
            connection.Web.MobileDomainControlId = txtDomainIDMobile.Text;
            connection.Web.MobilePasswordControlId = txtPasswordIDMobile.Text;
            connection.Web.MobileOTPControlId = txtOTPIDMobile.Text;
            connection.Web.MobileSubmitControlId = cbSubmitIDMobile.Entry.Text;

            return true;
        }

        /// <summary>
        /// Identifier for a node: its id when non-empty, else its name attribute, else an empty
        /// string; a null node also gives an empty string. For example, an input with name user and
        /// an empty id yields user.
        /// </summary>
        private static string GetHtmlControlId(HtmlNode item)
        {
            if (item == null)
                return string.Empty;

            var name = string.Empty;
            if (item.Attributes.Contains("name"))
            {
                name = item.Attributes["name"].Value;
            }

            if (!string.IsNullOrEmpty(item.Id))
            {
                return item.Id;
            }

            return name;
        }

        /// <summary>
        /// Position-based heuristic: the username box is taken to be the input directly before the
        /// first password input.
        /// </summary>
        private static class HtmlDiscover
        {
            /// <summary>
            /// Collects input elements whose type is text or password, plus email when
            /// emailAsUserName is true, in document order; inputs with no type attribute don't
            /// match. A missing document or no matches gives an empty array.
            /// </summary>
            public static HtmlNode[] ExtractInputs(HtmlDocument document, bool emailAsUserName = false)
            {
                if (document?.DocumentNode == null)
                    return new HtmlNode[0];

                var inputs = new List<HtmlNode>();

                var query = document.DocumentNode.SelectNodes("//input");
                foreach (var item in query ?? Enumerable.Empty<HtmlNode>())
                {
                    var type = item.Attributes["type"]?.Value;
                    if (type == "text" || type == "password" || (type == "email" && emailAsUserName))
                    {
                        inputs.Add(item);
                    }
                }

                return inputs.ToArray();
            }

            public static HtmlNode GetPasswordTextBox(HtmlNode[] inputs)
            {
                var index = GetPasswordTextBoxIndex(inputs);
                return index < 0 ? null : inputs[index];
            }

            /// <summary>
            /// Takes the input just before the first password box. For example, inputs [search
            /// text, login text, password] give index 2, so inputs[1], the login box; a password
            /// box at index 0, or none at all, gives null.
            /// </summary>
            public static HtmlNode GetUserTextBox(HtmlNode[] inputs)
            {
                var index = GetPasswordTextBoxIndex(inputs);
                return index < 1 ? null : inputs[index - 1];
            }

            /// <summary>
            /// Index of the first input whose type is password, or -1 when there is none or when an
            /// input before it has no type attribute.
            /// </summary>
            private static int GetPasswordTextBoxIndex(HtmlNode[] inputs)
            {
                for (var i = 0; i < inputs.Length; i++)
                {
                    var item = inputs[i];
                    if (!item.Attributes.Contains("type"))
                        return -1;
                    if (item.Attributes["type"].Value == "password")
                        return i;
                }

                return -1;
            }
        }

        /// <summary>
        /// Parses the page HTML, rebuilds the default submit list, and sets the default username,
        /// password and form IDs. Returns true when a username or password input was found; submit
        /// and form results don't count.
        /// </summary>
        private bool Discover(string html)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html);

            // The typed submit ID is kept because the list is cleared and rebuilt from this page.
            string lastSubmit = cbSubmitID.Entry.Text;
            (cbSubmitID.Model as ListStore)?.Clear();

            HtmlNode username = null;
            HtmlNode password = null;

            // Only input and button elements are selected here.
            HtmlNodeCollection nodeCollection = document.DocumentNode.SelectNodes("//input | //button");
            foreach (HtmlNode item in nodeCollection ?? Enumerable.Empty<HtmlNode>())
            {
                // An exception on one element skips just that element and the scan goes on.
                try
                {
                    if (string.Compare(item.Name, "input", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        if (!item.Attributes.Contains("type"))
                            continue;

                        if (string.Compare(item.Attributes["type"].Value, "hidden", StringComparison.InvariantCultureIgnoreCase) == 0)
                            continue;

                        var valueType = item.Attributes["type"].Value;
                        // First-pass guesses: the first text input becomes the username, and the
                        // last password input wins, since each one overwrites the previous one.
                        if (valueType == "text" && username == null)
                        {
                            username = item;
                        }
                        else if (valueType == "password")
                        {
                            password = item;
                        }
                        else if (valueType == "submit")
                        {
                            string id = GetHtmlControlId(item);
                            if (!string.IsNullOrEmpty(id))
                            {
                                (cbSubmitID.Model as ListStore)?.AppendValues(id);
                            }
                        }
                    }
                    else if (string.Compare(item.Name, "button", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        if (!item.Attributes.Contains("type"))
                            continue;

                        if (item.Attributes["type"].Value == "submit")
                        {
                            string id = GetHtmlControlId(item);
                            if (!string.IsNullOrEmpty(id))
                            {
                                (cbSubmitID.Model as ListStore)?.AppendValues(id);
                            }
                        }
                    }
                    else if (string.Compare(item.Name, "a", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        if (!item.Attributes.Contains("href"))
                            continue;

                        if (item.Attributes["href"].Value.ToUpper().Contains("javascript:WebForm_DoPostBackWithOptions".ToUpper()))
                        {
                            string id = GetHtmlControlId(item);
                            if (!string.IsNullOrEmpty(id))
                            {
                                (cbSubmitID.Model as ListStore)?.AppendValues(id);
                            }
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }

            // Selecting row 0 puts the first discovered submit ID into the entry.
            if (cbSubmitID.Model.IterNChildren() >= 1)
            {
                cbSubmitID.Active = 0;
            }

            // If nothing filled the entry, the submit ID typed before discovery is put back.
            if (!string.IsNullOrEmpty(lastSubmit) && string.IsNullOrEmpty(cbSubmitID.Entry.Text))
                cbSubmitID.Entry.Text = lastSubmit;

            // The adjacency heuristic overrides the first-pass guesses when it finds something; a
            // search text box placed before the login box would otherwise be taken as the
            // username. Email inputs are not included here.
            var inputs = HtmlDiscover.ExtractInputs(document);
            var user = HtmlDiscover.GetUserTextBox(inputs);
            var pass = HtmlDiscover.GetPasswordTextBox(inputs);

            // First priority on greedy textbox parsing
            if (user != null)
                username = user;
            if (pass != null)
                password = pass;

            // Fields are only overwritten for controls that were found, so an earlier value stays
            // when discovery misses one.
            if (username != null)
            {
                txtUsernameID.Text = GetHtmlControlId(username);
            }

            if (password != null)
            {
                txtPasswordID.Text = GetHtmlControlId(password);
            }

            // Walk up from the username, or from the password when there is no username, to the
            // nearest enclosing form; with no enclosing form, txtFormID is left as it was.
            var currentNode = username ?? password;
            while (currentNode != null)
            {
                if (string.Compare(currentNode.Name, "form", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    txtFormID.Text = GetHtmlControlId(currentNode);
                    break;
                }

                currentNode = currentNode.ParentNode;
            }

            if (username != null || password != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs when the script started by the timer tick returns; its result is the page's outer
        /// HTML, which Discover analyses before a success or warning message is shown.
        /// </summary>
        private void JsReadyHandler()
        {
            string scriptResult = webView.GetJavaScriptRespond();

            bool hasFoundControls = Discover(scriptResult);

            if (hasFoundControls)
            {
                UIManager.ShowMessage(MsgResources.WebPageAnalysisCompletedSuccessfully);
            }
            else
            {
                UIManager.ShowWarningMessage(MsgResources.WebPageAnalysisCompletedUnableToFindTheHtmlControlsUsernameOrPassword);
            }
        }

        /// <summary>
        /// Only a finished load, and only before discovery has run, restarts the debounce timer.
        /// </summary>
        private bool LoadChangedHandler(WebView.LoadChangedStruct evnt)
        {
            if (!hasDiscovered && evnt.evntType == (int)WebView.LoadEventType.WEBKIT_LOAD_LOAD_FINISHED)
            {
                webTimer.Stop(); // We stop first we start in case the last call taken more than 500ms 
                webTimer.Start();
            }

            return true;
        }

        /// <summary>
        /// Fills placeholder tokens instead of element IDs: into the default set for None, and into
        /// the mobile set for any other profile.
        /// </summary>
        private void OnAutomatic(object sender, EventArgs args)
        {
            if (Profile == WebBrowserHtmlProfile.None)
            {
                txtUsernameID.Text = "[UserName]";
                txtPasswordID.Text = "[Password]";
                cbSubmitID.Entry.Text = "[Enter]";
            }
            else
            {
                txtUsernameIDMobile.Text = "[UserName]";
                txtPasswordIDMobile.Text = "[Password]";
                cbSubmitIDMobile.Entry.Text = "[Enter]";
            }
        }

        /// <summary>
        /// Needs Url, which the parent page keeps in step with its URL entry; then it clears
        /// hasDiscovered and loads the URL after VariableManager replaces its variables.
        /// </summary>
        private void OnDiscover(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(Url))
            {
                UIManager.ShowMessage(MsgResources.WebsiteRequired);
                return;
            }

            hasDiscovered = false;

            try
            {
                webView.Open(VariableManager.ReplaceVariables(Url, connection));
            }
            catch (ArgumentException ex)
            {
                // WebKit throws an exception "cannot be empty or null or consist entirely of white space. (Parameter 'uri')" on invalid URL
                UIManager.ShowErrorMessage(MsgResources.UnableToNavigateTheUrlPleaseMakeSureTheURLIsValid);
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Shows Discover only for the None profile, and switches each field stack to its mobile
        /// child for Mobile, or to default otherwise.
        /// </summary>
        private void OnProfileChanged(object sender, EventArgs args)
        {
            var mode = this.Profile;

            butDiscover.Visible = mode == WebBrowserHtmlProfile.None;

            string name = mode == WebBrowserHtmlProfile.Mobile ? "mobile" : "default";

            stkDomain.VisibleChildName = name;
            stkForm.VisibleChildName = name;
            stkLoginButton.VisibleChildName = name;
            stkOTP.VisibleChildName = name;
            stkPassword.VisibleChildName = name;
            stkUsername.VisibleChildName = name;
        }

        /// <summary>
        /// Stops first so the timer fires once per burst, and sets hasDiscovered so later finished
        /// loads are ignored until the next OnDiscover.
        /// </summary>
        private void WebTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            webTimer.Stop();
            hasDiscovered = true;

            // The timer runs on another thread, so the script is evaluated on the GTK thread.
            ThreadManager.Invoke(new Action(() => webView.EvaluateJavaScript(@"document.documentElement.outerHTML.toString()")));
        }
    }
}
