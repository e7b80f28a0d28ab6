/*
 * Edits which HTML elements a web-browser connection's auto-login fills, with one set of IDs for
 * the default profile and one for the mobile profile. The IDs are copied from connection.Web into
 * the entries when the page is built and copied back in Save. Discovery fills the default-profile
 * IDs from a live page: OnDiscover opens the URL in the WebView, each finished load restarts a 500
 * ms timer, the timer tick fetches the page's outerHTML through JavaScript, and JsReadyHandler
 * passes that HTML to Discover. The hasDiscovered flag is cleared by OnDiscover and set by the
 * tick, so later loads of the same navigation are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Client.Controls;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;
using HtmlAgilityPack;
using Timer = System.Timers.Timer;

namespace Client.Views.Connections.ConnectionSettings.WebBrowserConnectionSettings
{
    public class WebBrowserAuthenticationControlIDView : Gtk.Grid, ISettingPage
    {
        /// <summary>
        /// Column of the cbProfile model that holds the enum value read by Profile.
        /// </summary>
        private const int PROFILE_COLUMN_VALUE = 1;
        [Builder.Object] private readonly Button butDiscover;

        [Builder.Object] private readonly ComboBox cbProfile;
        [Builder.Object] private readonly ComboBox cbSubmitID;
        [Builder.Object] private readonly ComboBox cbSubmitIDMobile;
        /// <summary>
        /// Settles discovery after loading: it is restarted on each finished load, so it fires only
        /// once loads have been quiet for its 500 ms interval.
        /// </summary>
        private readonly Timer webTimer = new Timer();
        [Builder.Object] private readonly Stack stkDomain;
        [Builder.Object] private readonly Stack stkForm;
        [Builder.Object] private readonly Stack stkLoginButton;
        [Builder.Object] private readonly Stack stkOTP;
        [Builder.Object] private readonly Stack stkPassword;
        [Builder.Object] private readonly Stack stkUsername;
        [Builder.Object] private readonly Entry txtDomainID;
        [Builder.Object] private readonly Entry txtDomainIDMobile;
        [Builder.Object] private readonly Entry txtFormID;
        [Builder.Object] private readonly Entry txtFormIDMobile;
        [Builder.Object] private readonly Entry txtOTPID;
        [Builder.Object] private readonly Entry txtOTPIDMobile;
        [Builder.Object] private readonly Entry txtPasswordID;
        [Builder.Object] private readonly Entry txtPasswordIDMobile;
        [Builder.Object] private readonly Entry txtUsernameID;
        [Builder.Object] private readonly Entry txtUsernameIDMobile;

        private readonly Connection connection;
        private readonly WebView webView;
        /// <summary>
        /// False from the Discover click until the timer fires; once true, LoadChangedHandler
        /// ignores further load events, so a page that keeps navigating is analysed only once per
        /// click.
        /// </summary>
        private bool hasDiscovered;

        public WebBrowserAuthenticationControlIDView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private WebBrowserAuthenticationControlIDView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Binds the [Builder.Object] fields and handlers from the builder; the entry
            // assignments below depend on it having run first.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.connection = connection;

            Url = connection.WebBrowserUrl;
            txtFormID.Text = connection.Web.FormId;
            txtUsernameID.Text = connection.Web.UserNameControlId;
            txtDomainID.Text = connection.Web.DomainControlId;
            txtPasswordID.Text = connection.Web.PasswordControlId;
            txtOTPID.Text = connection.Web.OTPControlId;
            cbSubmitID.Entry.Text = connection.Web.SubmitControlId;

            txtFormIDMobile.Text = connection.Web.MobileFormId;
            txtUsernameIDMobile.Text = connection.Web.MobileUserNameControlId;
            txtDomainIDMobile.Text = connection.Web.MobileDomainControlId;
            txtPasswordIDMobile.Text = connection.Web.MobilePasswordControlId;
            txtOTPIDMobile.Text = connection.Web.MobileOTPControlId;
            cbSubmitIDMobile.Entry.Text = connection.Web.MobileSubmitControlId;

            IntPtr webViewPtr = WebView.NewWebView();

            webView = new WebView(webViewPtr, WebView.webview_get_view(webViewPtr));
            webView.OnLoadChanged += LoadChangedHandler;
            webView.OnJsReadyHandler += JsReadyHandler;

            EnumHelper.PopulateLocalized<WebBrowserHtmlProfile>(cbProfile, value => value == WebBrowserHtmlProfile.Default);

            webTimer.Interval = 500;
            webTimer.Elapsed += WebTimer_Tick;
        }

        /// <summary>
        /// Starts as the connection's WebBrowserUrl; OnDiscover refuses to run while it is null or
        /// empty, and variables in it are replaced only when opening, not here.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Reads the enum from column PROFILE_COLUMN_VALUE of the active row; with no row active it
        /// falls back to Default.
        /// </summary>
        private WebBrowserHtmlProfile Profile => cbProfile.GetActiveIter(out var iter) ? (WebBrowserHtmlProfile)cbProfile.Model.GetValue(iter, PROFILE_COLUMN_VALUE) : WebBrowserHtmlProfile.Default;

        /// <summary>
        /// Copies every entry back onto connection.Web without validation, empty strings included,
        /// and always reports success.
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
        /// Prefers the id attribute and falls back to the name attribute: id="u" name="user" gives
        /// "u", name="user" alone gives "user", and neither attribute or a null node gives an empty
        /// string.
        /// </summary>
        private static string GetHtmlControlId(HtmlNode item)
        {
            if (item == null) { return string.Empty; }
            string name = string.Empty;
            if (item.Attributes.Contains("name"))
            {
                name = item.Attributes["name"].Value;
            }
            if (!string.IsNullOrEmpty(item.Id)) { return item.Id; }
            return name;
        }

        /// <summary>
        /// Parses the HTML and fills only default-profile fields: submit candidates, username,
        /// password and form IDs. Returns true when a username or password element was found; any
        /// field whose element is not found keeps its previous text.
        /// </summary>
        private bool Discover(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            // Kept so that a value the user typed survives if the rebuilt candidate list leaves
            // the entry empty.
            var previousSubmit = cbSubmitID.Entry.Text;

            (cbSubmitID.Model as ListStore)?.Clear();

            HtmlNode aUsername = null;
            HtmlNode aPassword = null;

            // First pass: the first text input is the username guess, the last password input
            // wins, and every submit input, submit button or link posting back through
            // WebForm_DoPostBackWithOptions that has an id or name becomes a submit candidate.
            foreach (HtmlNode item in doc.DocumentNode.Descendants())
            {
                // A node that throws while being examined is skipped so the rest of the page is
                // still scanned.
                try
                {
                    if (string.Compare(item.Name, "input", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        if (!item.Attributes.Contains("type")) { continue; }
                        if (string.Compare(item.Attributes["type"].Value, "hidden", System.StringComparison.InvariantCultureIgnoreCase) == 0) { continue; }

                        var type = item.Attributes["type"].Value;
                        // The type value is compared case-sensitively here, unlike the tag names.
                        if (type == "text" && aUsername == null)
                        {
                            aUsername = item;
                        }
                        else if (type == "password")
                        {
                            aPassword = item;
                        }
                        else if (type == "submit")
                        {
                            var htmlControlId = GetHtmlControlId(item);
                            if (!string.IsNullOrEmpty(htmlControlId))
                            {
                                (cbSubmitID.Model as ListStore)?.AppendValues(htmlControlId);
                            }
                        }
                    }
                    else if (string.Compare(item.Name, "button", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        if (!item.Attributes.Contains("type")) { continue; }
                        if (item.Attributes["type"].Value == "submit")
                        {
                            var htmlControlId = GetHtmlControlId(item);
                            if (!string.IsNullOrEmpty(htmlControlId))
                            {
                                (cbSubmitID.Model as ListStore)?.AppendValues(htmlControlId);
                            }
                        }
                    }
                    else if (string.Compare(item.Name, "a", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        if (!item.Attributes.Contains("href")) { continue; }
                        if (item.Attributes["href"].Value.ToUpper().Contains("javascript:WebForm_DoPostBackWithOptions".ToUpper()))
                        {
                            var htmlControlId = GetHtmlControlId(item);
                            if (!string.IsNullOrEmpty(htmlControlId))
                            {
                                (cbSubmitID.Model as ListStore)?.AppendValues(htmlControlId);
                            }
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }


            // Selects the first submit candidate when the scan found at least one.
            if (cbSubmitID.Model.IterNChildren() >= 1)
            {
                cbSubmitID.Active = 0;
            }

            if (!string.IsNullOrEmpty(previousSubmit) && string.IsNullOrEmpty(cbSubmitID.Entry.Text))
            {
                cbSubmitID.Entry.Text = previousSubmit;
            }

            // The second pass overrides the first when it finds a password: the username becomes
            // the input just before the first password input. With inputs text "q", text "user"
            // and password "pw", the first pass picked "q" but this picks "user".
            var inputs = HtmlDiscover.ExtractInputs(doc);
            var userTextBox = HtmlDiscover.GetUserTextBox(inputs);
            var passwordTextBox = HtmlDiscover.GetPasswordTextBox(inputs);

            if (userTextBox != null)
            {
                aUsername = userTextBox;
            }

            if (passwordTextBox != null)
            {
                aPassword = passwordTextBox;
            }

            if (aUsername != null)
            {
                txtUsernameID.Text = GetHtmlControlId(aUsername);
            }

            if (aPassword != null)
            {
                txtPasswordID.Text = GetHtmlControlId(aPassword);
            }

            // Walks up from the username, or from the password when there is no username, to the
            // nearest enclosing form; without one the form ID is left unchanged.
            HtmlNode currentNode = aUsername ?? aPassword;

            while (currentNode != null)
            {
                if (string.Compare(currentNode.Name, "form", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    txtFormID.Text = GetHtmlControlId(currentNode);
                    break;
                }

                currentNode = currentNode.ParentNode;
            }

            if (aUsername != null || aPassword != null) { return true; }

            return false;
        }

        /// <summary>
        /// Runs when the outerHTML requested by the timer tick is ready, and tells the user whether
        /// Discover found a username or password.
        /// </summary>
        private void JsReadyHandler()
        {
            string respond = webView.GetJavaScriptRespond();
            if (Discover(respond))
            {
                UIManager.ShowMessage(MsgResources.WebPageAnalysisCompletedSuccessfully);
            }
            else
            {
                UIManager.ShowWarningMessage(MsgResources.WebPageAnalysisCompletedUnableToFindTheHtmlControlsUsernameOrPassword);
            }
        }

        /// <summary>
        /// Always returns true; after discovery every event is ignored, and before it only the
        /// finished stage restarts the timer.
        /// </summary>
        private bool LoadChangedHandler(WebView.LoadChangedStruct evnt)
        {
            if (hasDiscovered) { return true; }

            WebView.WebKitLoadEvent evntType = (WebView.WebKitLoadEvent)evnt.evntType;

            if (evntType == WebView.WebKitLoadEvent.WEBKIT_LOAD_FINISHED)
            {
                // Stop then Start restarts the countdown, so two loads finishing 300 ms apart
                // yield one tick 500 ms after the second.
                webTimer.Stop();
                webTimer.Start();
            }
            return true;
        }

        /// <summary>
        /// Writes the bracketed tokens instead of element IDs into the username, password and
        /// submit fields of whichever profile is selected.
        /// </summary>
        void OnAutomatic(object sender, EventArgs args)
        {
            if (Profile == WebBrowserHtmlProfile.Default)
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

        void OnDiscover(object sender, EventArgs args)
        {
            // Nothing is loaded without a URL; the user is told and the flag is left untouched.
            if (string.IsNullOrEmpty(Url))
            {
                UIManager.ShowMessage(MsgResources.WebsiteRequired);
                return;
            }

            // Re-arms LoadChangedHandler so the new navigation can trigger discovery.
            hasDiscovered = false;

            try
            {
                // Variables in the URL are resolved against this connection before navigating; an
                // ArgumentException from this step is reported as an invalid URL and logged at
                // debug level.
                webView.Open(VariableManager.ReplaceVariables(Url, connection));
            }
            catch (ArgumentException ex)
            {
                UIManager.ShowErrorMessage(MsgResources.UnableToNavigateTheUrlPleaseMakeSureTheURLIsValid);
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Discovery is offered only for the Default profile, matching Discover writing only the
        /// default fields; the stacks switch to their "mobile" or "default" child.
        /// </summary>
        void OnProfileChanged(object sender, EventArgs args)
        {
            WebBrowserHtmlProfile profile = Profile;

            butDiscover.Visible = profile == WebBrowserHtmlProfile.Default;

            var pageName = profile == WebBrowserHtmlProfile.Mobile ? "mobile" : "default";

            stkForm.VisibleChildName = pageName;

            stkLoginButton.VisibleChildName = pageName;

            stkOTP.VisibleChildName = pageName;

            stkPassword.VisibleChildName = pageName;

            stkUsername.VisibleChildName = pageName;
        }

        /// <summary>
        /// Elapsed of System.Timers.Timer runs on a thread-pool thread, so the JavaScript call is
        /// passed to ThreadManager.Invoke; stopping first and setting hasDiscovered keeps later
        /// loads from scheduling another run.
        /// </summary>
        private void WebTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            webTimer.Stop();
            hasDiscovered = true;
            ThreadManager.Invoke(() => webView.EvaluateJavaScript("document.documentElement.outerHTML.toString()"));
        }

        /// <summary>
        /// Locates the login pair by position: the password field is the first password input, and
        /// the username is the input right before it.
        /// </summary>
        private class HtmlDiscover
        {
            /// <summary>
            /// Keeps inputs whose type is exactly text or password, plus email when emailAsUserName
            /// is true; Discover uses the default, so email inputs are dropped. An empty or
            /// input-less document gives an empty array.
            /// </summary>
            public static HtmlNode[] ExtractInputs(HtmlDocument document, bool emailAsUserName = false)
            {
                if (document?.DocumentNode == null)
                {
                    return new HtmlNode[0];
                }
                var inputNodes = document.DocumentNode.SelectNodes("//input");
                if (inputNodes == null)
                {
                    return new HtmlNode[0];
                }
                List<HtmlNode> inputTypes = new List<HtmlNode>();
                foreach (HtmlNode node in inputNodes)
                {
                    switch (node.Attributes["type"]?.Value)
                    {
                        case "text":
                        case "password":
                        case "email" when emailAsUserName != false:
                        {
                            inputTypes.Add(node);
                            continue;
                        }
                        default:
                        {
                            continue;
                        }
                    }
                }
                return inputTypes.ToArray();
            }

            public static HtmlNode GetPasswordTextBox(HtmlNode[] inputs)
            {
                var index = GetPasswordTextBoxIndex(inputs);
                return index >= 0 ? inputs[index] : null;
            }

            public static HtmlNode GetUserTextBox(HtmlNode[] inputs)
            {
                var index = GetPasswordTextBoxIndex(inputs);
                // A password at index 0 has no input before it, so no username is returned in that
                // case.
                return index >= 1 ? inputs[index - 1] : null;
            }

            /// <summary>
            /// Returns the index of the first password input, or -1 when there is none or when an
            /// input without a type attribute comes first.
            /// </summary>
            private static int GetPasswordTextBoxIndex(HtmlNode[] inputs)
            {
                for (int i = 0; i < inputs.Length; i++)
                {
                    var node = inputs[i];
                    if (!node.Attributes.Contains("type")) { return -1; }
                    if (node.Attributes["type"].Value == "password") { return i; }
                }
                return -1;
            }
        }
    }
}
