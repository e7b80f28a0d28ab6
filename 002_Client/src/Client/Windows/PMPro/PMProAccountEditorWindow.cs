/*
 * Edits one PMPro token's user name, workstation and authorization token. The constructor fills
 * the entries from an existing token, loads the distinct user names from the token list into a
 * combo box and fills in defaults for an empty user name or workstation. With tokenOnly it asks
 * just for a new token. OK copies the entries into PMProToken, which the caller reads once the
 * dialog returns.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using System.IO;

namespace Client.Windows.PMPro
{
    public class PMProAccountEditorWindow : BaseModalDialog
    {
        #region ui
        [Builder.Object] readonly Button butOk;
        [Builder.Object] readonly ComboBox cbUsername;
        [Builder.Object] readonly Entry txtUsername;
        [Builder.Object] readonly Entry txtWorkstation;
        [Builder.Object] readonly Label lblTitle;

        private readonly PasswordEntry txtToken;
        #endregion

        private readonly bool isNew;
        private readonly bool tokenOnly;
        private PMProToken[] tokens;

        public PMProAccountEditorWindow(PMProToken[] tokens, PMProToken currentToken , bool isNew, bool tokenOnly = false) : this(tokens, currentToken, isNew, tokenOnly, BuilderHelper.CreateBuilder())
        {
        }

        private PMProAccountEditorWindow(PMProToken[] tokens, PMProToken currentToken, bool isNew, bool tokenOnly, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();

            this.isNew = isNew;
            this.tokenOnly = tokenOnly;
            this.tokens = tokens;
            // PMProToken is the object that was passed in, or a new one when none was given. OnOk
            // writes the edited values into that same instance.
            PMProToken = currentToken ?? new PMProToken();

            var passwordVisibilityButton = new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            this.txtToken = new PasswordEntry(builder.GetRawOwnedObject("txtToken"), builder.GetObject("butPasswordVisibility") as Button);
            // Connected after the entry's own handler, so the token read here includes the last key typed.
            this.txtToken.Changed += OnValueChanged;

            // With no token to edit the constructor stops here: the entries stay blank, the
            // user-name combo is not filled and no defaults are applied.
            if (currentToken == null)
            {
                return;
            }

            this.txtUsername.Text = currentToken.UserName;
            this.txtWorkstation.Text = currentToken.Workstation;
            this.txtToken.Password = currentToken.Token;

            // Token-only mode keeps user name and workstation but clears the token and locks both
            // user-name controls, so the token is the one value left to enter.
            if (tokenOnly)
            {
                this.lblTitle.Text = MsgResources.TheAuthorizationTokenIsMissingForThisWorkstationPleaseProvideIt;
                this.txtToken.Password = string.Empty;
                this.txtUsername.Sensitive = false;
                this.cbUsername.Sensitive = false;
            }

            LoadUsernameList();

            if (string.IsNullOrEmpty(PMProToken.UserName))
            {
                // Takes the last path segment of the current user name, as Path.GetFileName splits
                // it, and writes it to both the token and the entry.
                PMProToken.UserName = System.IO.Path.GetFileName(SecurityManager.CurrentWindowsUserName);
                this.txtUsername.Text = System.IO.Path.GetFileName(SecurityManager.CurrentWindowsUserName);
            }

            if (string.IsNullOrEmpty(PMProToken.Workstation))
            {
                // The machine name becomes the default workstation for both the token and its
                // entry.
                PMProToken.Workstation = System.Environment.MachineName;
                this.txtWorkstation.Text = System.Environment.MachineName;
            }
        }

        public PMProToken PMProToken { get; }

        void LoadUsernameList()
        {
            if (this.tokens == null)
            {
                return;
            }

            // Grouping by UserName and keeping the first token of each group gives one combo entry
            // per distinct user name, in the order first seen.
            var allUserNames = this.tokens.GroupBy(t => t.UserName).Select(t => t.First());
            foreach (var userName in allUserNames)
            {
                if (userName != null)
                {
                    (this.cbUsername.Model as ListStore)?.AppendValues(userName.UserName);
                }
            }
        }

        private void OnBrowse(object sender, EventArgs args)
        {
            UIManager.SelectHost(null);
        }

        private void OnOk(object sender, EventArgs args)
        {
            PMProToken.UserName = txtUsername.Text;
            PMProToken.Workstation = txtWorkstation.Text;
            PMProToken.Token = txtToken.Password;

            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        private void OnValueChanged(object sender, EventArgs args)
        {
            // OK is enabled only while user name, workstation and token are all non-empty.
            butOk.Sensitive = !string.IsNullOrEmpty(txtUsername.Text) && !string.IsNullOrEmpty(txtWorkstation.Text) && !string.IsNullOrEmpty(txtToken.Password);
        }
    }
}
