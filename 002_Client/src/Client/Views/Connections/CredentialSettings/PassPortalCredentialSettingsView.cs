/*
 * Edits the settings a credential connection uses to fetch a password from PassPortal. The host is
 * reached either through an endpoint name or through a full URL, and the login email, master
 * password and organization passphrase are entered here. The chosen password entry is kept as two
 * hidden ids plus four rows of a read-only info list. The constructor appends those four rows
 * before LoadSettings fills them from the connection. OnBrowse opens a selection dialog against
 * the current host and fills in the chosen entry, and Save validates everything before writing it
 * back. The toggle handlers show or disable groups of widgets according to the host mode and the
 * two prompt check boxes.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Core;
using Daldevel;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Daldevel.Utils;

namespace Client.Views.Connections.CredentialSettings
{
    [EditorForTypeDescriptor(typeof(PassPortalCredentialResolverConnectionTypeDescriptor))]
    public class PassPortalCredentialSettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// In storeInfo, column 0 holds the row label and column 1 holds the value that the
        /// properties below read and write.
        /// </summary>
        private const int INFO_COLUMN_NAME = 0;
        private const int INFO_COLUMN_VALUE = 1;

        /// <summary>
        /// In storeHost, column 1 holds the PassPortalHostMode for each row.
        /// </summary>
        private const int COMBO_BOX_COLUMN_NAME = 0;
        private const int COMBO_BOX_COLUMN_VALUE = 1;

        [Builder.Object]
        private readonly ComboBox cbHost;
        [Builder.Object]
        private readonly ListStore storeHost;
        [Builder.Object]
        private readonly ComboBox cbEndpoint;
        [Builder.Object]
        private readonly Entry txtUrl;
        [Builder.Object]
        private readonly Entry txtEmail;
        [Builder.Object]
        private readonly CheckButton chkPromptPassphrase;
        [Builder.Object]
        private readonly TreeView treeInfo;
        [Builder.Object]
        private readonly ListStore storeInfo;
        [Builder.Object]
        private readonly CheckButton chkPromptList;
        /// <summary>
        /// These size groups serve as widget sets that OnHostChange shows or hides and the toggle
        /// handlers enable or disable.
        /// </summary>
        [Builder.Object]
        private readonly SizeGroup sgEndPoint;
        [Builder.Object]
        private readonly SizeGroup sgUrl;
        [Builder.Object]
        private readonly SizeGroup sgPromptList;
        [Builder.Object]
        private readonly SizeGroup sgPromptPassphrase;
        private readonly PasswordEntry txtMasterPassword;
        private readonly PasswordEntry txtPassphrase;
        private readonly Connection connection;
        /// <summary>
        /// Iterators to the four fixed info rows, appended in the constructor. The properties below
        /// read and write the value column through them.
        /// </summary>
        private readonly TreeIter iterClient;
        private readonly TreeIter iterCredential;
        private readonly TreeIter iterUsername;
        private readonly TreeIter iterDescription;
        /// <summary>
        /// The selected entry's id and client id have no widget. LoadSettings and OnBrowse set
        /// them, and Save stores them.
        /// </summary>
        private string id;
        private string clientId;

        private string ClientName
        {
            get { return (string)storeInfo.GetValue(iterClient, INFO_COLUMN_VALUE); }
            set { storeInfo.SetValue(iterClient, INFO_COLUMN_VALUE, value); }
        }

        private string CredentialType
        {
            get { return (string)storeInfo.GetValue(iterCredential, INFO_COLUMN_VALUE); }
            set { storeInfo.SetValue(iterCredential, INFO_COLUMN_VALUE, value); }
        }

        private string Username
        {
            get { return (string)storeInfo.GetValue(iterUsername, INFO_COLUMN_VALUE); }
            set { storeInfo.SetValue(iterUsername, INFO_COLUMN_VALUE, value); }
        }

        private string Description
        {
            get { return (string)storeInfo.GetValue(iterDescription, INFO_COLUMN_VALUE); }
            set { storeInfo.SetValue(iterDescription, INFO_COLUMN_VALUE, value); }
        }

        private string Url
        {
            get
            {
                if (!cbHost.GetActiveIter(out TreeIter hostIter))
                {
                    return string.Empty;
                }

                switch ((PassPortalHostMode)storeHost.GetValue(hostIter, COMBO_BOX_COLUMN_VALUE))
                {
                    case PassPortalHostMode.Endpoint:
                        return $"https://{cbEndpoint.Entry.Text}.passportalmsp.com";
                    case PassPortalHostMode.Url:
                        return txtUrl.Text;
                    default:
                        return string.Empty;
                }
            }
        }

        public PassPortalCredentialSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private PassPortalCredentialSettingsView(Connection connection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPassphraseVisibility"));
            txtMasterPassword = new PasswordEntry(builder.GetRawOwnedObject("txtMasterPassword"), builder.GetObject("butPasswordVisibility") as Button)
            {
                TouchConnection = this.connection
            };
            txtPassphrase = new PasswordEntry(builder.GetRawOwnedObject("txtPassphrase"),  builder.GetObject("butPassphraseVisibility") as Button)
            {
                TouchConnection = this.connection
            };

            // The four rows are appended with empty values before LoadSettings, because the info
            // properties need these iterators to exist.
            iterClient = storeInfo.AppendValues(UIResources.lblClientName, string.Empty);
            iterCredential = storeInfo.AppendValues(UIResources.lblCredentialType, string.Empty);
            iterUsername = storeInfo.AppendValues(UIResources.lblUserName, string.Empty);
            iterDescription = storeInfo.AppendValues(UIResources.lblDescription, string.Empty);

            LoadSettings();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows its message and returns
        /// false before anything is written to the connection.
        /// </summary>
        public override bool Save()
        {
            // A username is needed only when the password is not picked from a list at connect
            // time.
            if (!chkPromptList.Active && string.IsNullOrEmpty(Username))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return false;
            }

            if (string.IsNullOrEmpty(txtMasterPassword.Password))
            {
                UIManager.ShowErrorMessage(MsgResources.ThePasswordIsRequired);
                return false;
            }

            // The passphrase may be empty only when the user is prompted for it at use.
            if (!chkPromptPassphrase.Active && string.IsNullOrEmpty(txtPassphrase.Password))
            {
                UIManager.ShowErrorMessage(MsgResources.TheOrganizationPassphraseIsRequired);
                return false;
            }

            // Rejects the case where no entry was selected at all: every id and info field is
            // empty and list prompting is off.
            if (string.IsNullOrEmpty(id) && string.IsNullOrEmpty(clientId) && string.IsNullOrEmpty(ClientName) &&
                string.IsNullOrEmpty(Description) && string.IsNullOrEmpty(Username) && !chkPromptList.Active)
            {
                UIManager.ShowErrorMessage(MsgResources.APasswordMustBeSelected);
                return false;
            }

            // With no host mode row active, the save fails without a message.
            if (!cbHost.GetActiveIter(out TreeIter hostIter))
            {
                return false;
            }

            var hostMode = (PassPortalHostMode)storeHost.GetValue(hostIter, COMBO_BOX_COLUMN_VALUE);
            switch (hostMode)
            {
                // The guard makes this case match only an empty endpoint. A filled endpoint
                // matches no case and falls through to the writes below.
                case PassPortalHostMode.Endpoint when string.IsNullOrEmpty(cbEndpoint.Entry.Text):
                    UIManager.ShowErrorMessage(MsgResources.TheEndpointIsRequired);
                    return false;
                case PassPortalHostMode.Url:
                {
                    if (string.IsNullOrEmpty(txtUrl.Text))
                    {
                        UIManager.ShowErrorMessage(MsgResources.TheUrlIsRequired);
                        return false;
                    }

                    if (!txtUrl.Text.ToLowerInvariant().StartsWith("http://") &&
                        !txtUrl.Text.ToLowerInvariant().StartsWith("https://") &&
                        UIManager.ShowYesNoQuestionMessage(MsgResources.TheUrlDoesntStartWithHttpOrHttpsDoYouWantToContinue) !=
                        System.Windows.Forms.DialogResult.Yes)
                    {
                        return false;
                    }
                    break;
                }
            }

            connection.Credentials.PassPortalHostMode = hostMode;
            // In Url mode the endpoint field holds the typed URL, as the reader takes it.
            connection.Credentials.PassPortalEndPoint = hostMode == PassPortalHostMode.Url ? txtUrl.Text : cbEndpoint.Entry.Text;
            // txtEmail is the account login, which is separate from PassPortalPasswordUserName,
            // the username of the selected entry.
            connection.Credentials.PassPortalUsername = txtEmail.Text;
            connection.Credentials.PassPortalPassword = txtMasterPassword.Password;
            connection.Credentials.PassPortalOrganizationPassphrase = txtPassphrase.Password;
            connection.Credentials.PassPortalPromptForOrganizationPassphrase = chkPromptPassphrase.Active;
            connection.Credentials.PassPortalPromptWithPasswordList = chkPromptList.Active;
            connection.Credentials.PassPortalPasswordID = id;
            connection.Credentials.PassPortalPasswordClientID = clientId;
            connection.Credentials.PassPortalPasswordClientName = ClientName;
            connection.Credentials.PassPortalPasswordCredentialName = CredentialType;
            connection.Credentials.PassPortalPasswordUserName = Username;
            connection.Credentials.PassPortalPasswordDescription = Description;

            return true;
        }

        private void LoadSettings()
        {
            // The host combo selects the stored mode, and the stored endpoint goes only into the
            // field that matches that mode.
            EnumHelper.PopulateLocalized<PassPortalHostMode>(cbHost, value => value == connection.Credentials.PassPortalHostMode);
            if (connection.Credentials.PassPortalHostMode == PassPortalHostMode.Url)
            {
                txtUrl.Text = connection.Credentials.PassPortalEndPoint;
            }
            else
            {
                cbEndpoint.Entry.Text = connection.Credentials.PassPortalEndPoint;
            }
            txtEmail.Text = connection.Credentials.PassPortalUsername;
            txtMasterPassword.Password = connection.Credentials.PassPortalPassword;
            txtPassphrase.Password = connection.Credentials.PassPortalOrganizationPassphrase;
            chkPromptPassphrase.Active = connection.Credentials.PassPortalPromptForOrganizationPassphrase;
            chkPromptList.Active = connection.Credentials.PassPortalPromptWithPasswordList;
            id = connection.Credentials.PassPortalPasswordID;
            clientId = connection.Credentials.PassPortalPasswordClientID;
            ClientName = connection.Credentials.PassPortalPasswordClientName;
            CredentialType = connection.Credentials.PassPortalPasswordCredentialName;
            Username = connection.Credentials.PassPortalPasswordUserName;
            Description = connection.Credentials.PassPortalPasswordDescription;
        }

        /// <summary>
        /// Runs the same host checks as Save, gets the organization passphrase, then lets the user
        /// pick an entry. The result fills only the view's fields, and nothing reaches the
        /// connection until Save.
        /// </summary>
        private void OnBrowse(object sender, EventArgs args)
        {
            if (!cbHost.GetActiveIter(out TreeIter hostIter))
            {
                return;
            }

            var hostMode = (PassPortalHostMode)storeHost.GetValue(hostIter, COMBO_BOX_COLUMN_VALUE);
            switch (hostMode)
            {
                case PassPortalHostMode.Endpoint when string.IsNullOrEmpty(cbEndpoint.Entry.Text):
                    UIManager.ShowErrorMessage(MsgResources.TheEndpointIsRequired);
                    return;
                case PassPortalHostMode.Url:
                {
                    if (string.IsNullOrEmpty(txtUrl.Text))
                    {
                        UIManager.ShowErrorMessage(MsgResources.TheUrlIsRequired);
                        return;
                    }

                    if (!txtUrl.Text.ToLowerInvariant().StartsWith("http://") &&
                        !txtUrl.Text.ToLowerInvariant().StartsWith("https://") &&
                        UIManager.ShowYesNoQuestionMessage(MsgResources.TheUrlDoesntStartWithHttpOrHttpsDoYouWantToContinue) !=
                        System.Windows.Forms.DialogResult.Yes)
                    {
                        return;
                    }
                    break;
                }
            }

            string organizationPassphrase;

            // When prompting is on, the passphrase is asked for now and never stored. An empty or
            // dismissed prompt aborts the browse.
            if (chkPromptPassphrase.Active)
            {
                organizationPassphrase = UIService.ShowPassPortalOrganizationPassphrase();
                if (string.IsNullOrEmpty(organizationPassphrase))
                {
                    return;
                }
            }
            else
            {
                organizationPassphrase = txtPassphrase.Password;
            }

            // Passes the address built by Url together with the typed login and master password.
            ISelectPassPortalEntryResult result = UIService.ShowSelectPassPortalEntry(Url, txtEmail.Text, txtMasterPassword.Password, organizationPassphrase, null);
            if (result.Canceled)
            {
                return;
            }

            id = result.ID;
            clientId = result.ClientID;
            ClientName = result.ClientName;
            Description = result.Description;
            Username = result.Username;
            CredentialType = result.CredentialName;
        }

        /// <summary>
        /// In Endpoint mode only the endpoint widgets are visible, and in Url mode only the URL
        /// widgets. Any other mode hides both sets, and with no active row nothing changes.
        /// </summary>
        private void OnHostChange(object sender, EventArgs args)
        {
            if (!cbHost.GetActiveIter(out TreeIter hostIter))
            {
                return;
            }

            var hostMode = (PassPortalHostMode)storeHost.GetValue(hostIter, COMBO_BOX_COLUMN_VALUE);

            sgEndPoint.Widgets.ForEach(widget => widget.Visible = hostMode == PassPortalHostMode.Endpoint);
            sgUrl.Widgets.ForEach(widget => widget.Visible = hostMode == PassPortalHostMode.Url);
        }

        /// <summary>
        /// While list prompting is on, the widgets for a fixed entry are disabled.
        /// </summary>
        private void OnPromptWithListToggle(object sender, EventArgs args)
        {
            sgPromptList.Widgets.ForEach(widget => widget.Sensitive = !chkPromptList.Active);
        }

        /// <summary>
        /// While prompting for the passphrase is on, the passphrase widgets are disabled.
        /// </summary>
        private void OnPromptForPassphraseToggle(object sender, EventArgs args)
        {
            sgPromptPassphrase.Widgets.ForEach(widget => widget.Sensitive = !chkPromptPassphrase.Active);
        }
    }
}
