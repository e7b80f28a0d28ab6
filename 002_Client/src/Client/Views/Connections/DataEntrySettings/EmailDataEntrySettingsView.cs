/*
 * Edits a connection's email account settings: name, address and S/MIME, plus host, port, user,
 * password, SSL and authentication type for each of POP3, IMAP and SMTP. LoadSettings copies the
 * DataEntry values into the widgets and into three port fields. The ports live in ints rather than
 * widgets because each port is a button whose label shows the value, and the value changes only
 * through a selection dialog or a generator. Save writes everything back only when the data entry
 * carries an EmailAccount type info. An SMTP toggle handler enables the SMTP credential widgets
 * only when they apply.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
    [EditorForTypeDescriptor(typeof(DataEntryEmailAccountConnectionTypeDescriptor))]
    public class EmailDataEntrySettingsView : BaseConnectionSettingsView
    {
        #region Constants

        /// <summary>
        /// A port of 0 stands for "use the default": the port button then shows translated default
        /// text instead of a number.
        /// </summary>
        private const int DEFAULT_PORT = 0;
        #endregion

        #region Fields

        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtEmail;
        [Builder.Object] private readonly CheckButton chkUseSMIME;

        [Builder.Object] private readonly Entry txtHostPOP3;
        [Builder.Object] private readonly Button butPortPOP3;
        [Builder.Object] private readonly Button butPortGeneratorPOP3;
        [Builder.Object] private readonly Entry txtUsernamePOP3;
        [Builder.Object] private readonly CheckButton chkSSLPOP3;
        [Builder.Object] private readonly ComboBox cbAuthenticationPOP3;
        [Builder.Object] private readonly ListStore storeAuthenticationPOP3;
        private readonly PasswordEntry txtPasswordPOP3; // Custom widget not supported by GtkBuilder

        [Builder.Object] private readonly Entry txtHostIMAP;
        [Builder.Object] private readonly Button butPortIMAP;
        [Builder.Object] private readonly Button butPortGeneratorIMAP;
        [Builder.Object] private readonly Entry txtUsernameIMAP;
        [Builder.Object] private readonly CheckButton chkSSLIMAP;
        [Builder.Object] private readonly ComboBox cbAuthenticationIMAP;
        [Builder.Object] private readonly ListStore storeAuthenticationIMAP;
        private readonly PasswordEntry txtPasswordIMAP; // Custom widget not supported by GtkBuilder

        [Builder.Object] private readonly Entry txtHostSMTP;
        [Builder.Object] private readonly Button butPortSMTP;
        [Builder.Object] private readonly Button butPortGeneratorSMTP;
        [Builder.Object] private readonly CheckButton chkRequiresAuthenticationSMTP;
        [Builder.Object] private readonly CheckButton chkUseSameAsIncomingSTMP;
        [Builder.Object] private readonly Entry txtUsernameSMTP;
        [Builder.Object] private readonly CheckButton chkSSLSMTP;
        [Builder.Object] private readonly ComboBox cbAuthenticationSMTP;
        [Builder.Object] private readonly ListStore storeAuthenticationSMTP;
        [Builder.Object] private readonly SizeGroup sgCredentialsSMTP;
        private readonly PasswordEntry txtPasswordSMTP; // Custom widget not supported by GtkBuilder

        private readonly Connection connection;

        #endregion

        /// <summary>
        /// Current port per protocol, read by Save and changed by SelectPort and GeneratePort,
        /// which take it by ref; 0 means default.
        /// </summary>
        private int portPOP3;
        private int portIMAP;
        private int portSMTP;

        public EmailDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// LoadSettings runs last because it writes into the PasswordEntry fields created just
        /// above.
        /// </summary>
        private EmailDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            #region Authentication controls
            var butVisibilityPOP3 = new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilityPOP3"));
            var butVisibilityIMAP = new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilityIMAP"));
            var butVisibilitySMTP = new PasswordVisibilityButton(builder.GetRawOwnedObject("butVisibilitySMTP"));

            // The same builder visibility button is fetched again as a Button and handed to the
            // entry it controls.
            this.txtPasswordPOP3 = new PasswordEntry(builder.GetRawOwnedObject("txtPasswordPOP3"), builder.GetObject("butVisibilityPOP3") as Button) { TouchConnection = connection };
            this.txtPasswordIMAP = new PasswordEntry(builder.GetRawOwnedObject("txtPasswordIMAP"), builder.GetObject("butVisibilityIMAP") as Button) { TouchConnection = connection };
            this.txtPasswordSMTP = new PasswordEntry(builder.GetRawOwnedObject("txtPasswordSMTP"), builder.GetObject("butVisibilitySMTP") as Button) { TouchConnection = connection };
            #endregion

            LoadSettings();
        }

        public override bool Save()
        {
            // Without an EmailAccount type info, Save succeeds without touching any email
            // property, so edits made on this view are not stored.
            if (this.connection.DataEntry.ConnectionTypeInfos.FirstOrDefault(typeInfo => typeInfo.DataEntryConnectionType == DataEntryConnectionType.EmailAccount) == null)
            {
                return true;
            }

            // General
            this.connection.DataEntry.EmailYourName = this.txtName.Text;
            this.connection.DataEntry.Email = this.txtEmail.Text;
            this.connection.DataEntry.EmailSMIME = this.chkUseSMIME.Active;

            // POP3
            this.connection.DataEntry.EmailPOP3HostName = this.txtHostPOP3.Text;
            this.connection.DataEntry.EmailPOP3Port = this.portPOP3;
            this.connection.DataEntry.EmailPOP3UserName = this.txtUsernamePOP3.Text;
            this.connection.DataEntry.EmailPOP3Password = this.txtPasswordPOP3.Password;
            this.connection.DataEntry.EmailPOP3SSL = this.chkSSLPOP3.Active;
            // If the POP3 authentication combo has no active item, Save stops and reports failure.
            // The general and POP3 values above have already been written to the data entry by
            // then.
            if (!cbAuthenticationPOP3.GetActiveIter(out TreeIter iterPOP3))
            {
                return false;
            }
            // Column 1 of the authentication store is read as the EmailAuthenticationType value.
            this.connection.DataEntry.EmailPOP3Authentication = (EmailAuthenticationType)storeAuthenticationPOP3.GetValue(iterPOP3, 1);

            // IMAP
            this.connection.DataEntry.EmailIMAPHostName = this.txtHostIMAP.Text;
            this.connection.DataEntry.EmailIMAPPort = this.portIMAP;
            this.connection.DataEntry.EmailIMAPUserName = this.txtUsernameIMAP.Text;
            this.connection.DataEntry.EmailIMAPPassword = this.txtPasswordIMAP.Password;
            this.connection.DataEntry.EmailIMAPSSL = this.chkSSLIMAP.Active;
            // Same early exit as POP3. On failure here, general and POP3 values are saved but no
            // SMTP values are.
            if (!cbAuthenticationIMAP.GetActiveIter(out TreeIter iterIMAP))
            {
                return false;
            }
            this.connection.DataEntry.EmailIMAPAuthentication = (EmailAuthenticationType)storeAuthenticationIMAP.GetValue(iterIMAP, 1);

            // SMTP
            this.connection.DataEntry.EmailSMTPHostName = this.txtHostSMTP.Text;
            this.connection.DataEntry.EmailSMTPPort = this.portSMTP;
            this.connection.DataEntry.EmailSMTPRequiresAuthentication = this.chkRequiresAuthenticationSMTP.Active;
            this.connection.DataEntry.EmailSMTPUseSamesAsIncoming = this.chkUseSameAsIncomingSTMP.Active;
            this.connection.DataEntry.EmailSMTPUserName = this.txtUsernameSMTP.Text;
            this.connection.DataEntry.EmailSMTPPassword = this.txtPasswordSMTP.Password;
            this.connection.DataEntry.EmailSMTPSSL = this.chkSSLSMTP.Active;
            // Failure here leaves every other field saved and only the SMTP authentication type
            // unchanged.
            if (!cbAuthenticationSMTP.GetActiveIter(out TreeIter iterSMTP))
            {
                return false;
            }
            this.connection.DataEntry.EmailSMTPAuthentication = (EmailAuthenticationType)storeAuthenticationSMTP.GetValue(iterSMTP, 1);

            return true;
        }

        private void LoadSettings()
        {
            // General
            this.txtName.Text = this.connection.DataEntry.EmailYourName;
            this.txtEmail.Text = this.connection.DataEntry.Email;
            this.chkUseSMIME.Active = this.connection.DataEntry.EmailSMIME;

            // POP3
            this.txtHostPOP3.Text = this.connection.DataEntry.EmailPOP3HostName;
            this.portPOP3 = this.connection.DataEntry.EmailPOP3Port;
            // Only a non-default port replaces the button label. For example, 995 shows "995",
            // while 0 leaves the builder's label as it was.
            if (this.portPOP3 != DEFAULT_PORT)
            {
                this.butPortPOP3.Label = this.connection.DataEntry.EmailPOP3Port.ToString();
            }
            this.txtUsernamePOP3.Text = this.connection.DataEntry.EmailPOP3UserName;
            this.txtPasswordPOP3.Password = this.connection.DataEntry.EmailPOP3Password;
            this.chkSSLPOP3.Active = this.connection.DataEntry.EmailPOP3SSL;
            // Fills the combo with the localized enum values; the predicate marks the entry equal
            // to the stored POP3 authentication type.
            EnumHelper.PopulateLocalized<EmailAuthenticationType>(this.cbAuthenticationPOP3, value => value == this.connection.DataEntry.EmailPOP3Authentication);

            // IMAP
            this.txtHostIMAP.Text = this.connection.DataEntry.EmailIMAPHostName;
            this.portIMAP = this.connection.DataEntry.EmailIMAPPort;
            if (this.portIMAP != DEFAULT_PORT)
            {
                this.butPortIMAP.Label = this.connection.DataEntry.EmailIMAPPort.ToString();
            }
            this.txtUsernameIMAP.Text = this.connection.DataEntry.EmailIMAPUserName;
            this.txtPasswordIMAP.Password = this.connection.DataEntry.EmailIMAPPassword;
            this.chkSSLIMAP.Active = this.connection.DataEntry.EmailIMAPSSL;
            EnumHelper.PopulateLocalized<EmailAuthenticationType>(this.cbAuthenticationIMAP, value => value == this.connection.DataEntry.EmailIMAPAuthentication);

            // SMTP
            this.txtHostSMTP.Text = this.connection.DataEntry.EmailSMTPHostName;
            this.portSMTP = this.connection.DataEntry.EmailSMTPPort;
            if (this.portSMTP != DEFAULT_PORT)
            {
                this.butPortSMTP.Label = this.connection.DataEntry.EmailSMTPPort.ToString();
            }
            this.chkRequiresAuthenticationSMTP.Active = this.connection.DataEntry.EmailSMTPRequiresAuthentication;
            this.chkUseSameAsIncomingSTMP.Active = this.connection.DataEntry.EmailSMTPUseSamesAsIncoming;
            this.txtUsernameSMTP.Text = this.connection.DataEntry.EmailSMTPUserName;
            this.txtPasswordSMTP.Password = this.connection.DataEntry.EmailSMTPPassword;
            this.chkSSLSMTP.Active = this.connection.DataEntry.EmailSMTPSSL;
            EnumHelper.PopulateLocalized<EmailAuthenticationType>(this.cbAuthenticationSMTP, value => value == this.connection.DataEntry.EmailSMTPAuthentication);
        }

        /// <summary>
        /// Runs a modal PortSelectionWindow seeded with the default (0) and the current port. Apply
        /// takes the chosen port and shows it, or the default text if it is 0. Accept resets to the
        /// window's DefaultPort and shows the default text. Any other response leaves both the port
        /// and the label unchanged, and the window is destroyed on every path.
        /// </summary>
        private void SelectPort(Button button, ref int port)
        {
            var window = new PortSelectionWindow(DEFAULT_PORT, port);
            // The default text is looked up by the button's widget name, so each port button needs
            // a matching translation key.
            var translatedDefault = LocalizationManager.Source.GetTranslationWithNull(button.Name, LocalizationManager.UICulture);

            switch ((ResponseType)window.Run())
            {
                case ResponseType.Apply:
                    port = window.Port;
                    button.Label = port == DEFAULT_PORT ? translatedDefault : port.ToString();
                    break;
                case ResponseType.Accept: // ResponseType.Accept is defaults
                    port = window.DefaultPort;
                    button.Label = translatedDefault;
                    break;
            }

            window.Destroy();
        }

        /// <summary>
        /// A generator result of -1 keeps the current port. For example, with port 110 and a result
        /// of -1 the port stays 110 and the label reads "110"; with a result of 2525 the port and
        /// label become 2525.
        /// </summary>
        private void GeneratePort(Button button, ref int port)
        {
            var generatedPort = UIManager.GeneratePort(port);
            port = generatedPort == -1 ? port : generatedPort;
            button.Label = port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(button.Name, LocalizationManager.UICulture) : port.ToString();
        }

        /// <summary>
        /// Requires-authentication on and same-as-incoming off enables the SMTP credential widgets.
        /// Turning same-as-incoming on disables them. Turning requires-authentication off disables
        /// the credentials and the same-as-incoming checkbox as well.
        /// </summary>
        private void OnSMTPToggle(object sender, EventArgs args)
        {
            this.chkUseSameAsIncomingSTMP.Sensitive = this.chkRequiresAuthenticationSMTP.Active;
            this.sgCredentialsSMTP.Widgets.ForEach(widget => widget.Sensitive = this.chkRequiresAuthenticationSMTP.Active && !this.chkUseSameAsIncomingSTMP.Active);
        }

        /// <summary>
        /// The field is passed by ref, so the helper updates this.portPOP3 directly and Save sees
        /// the new value.
        /// </summary>
        private void OnSelectPortPOP3(object sender, EventArgs args)
        {
            this.SelectPort(this.butPortPOP3, ref this.portPOP3);
        }

        private void OnSelectPortIMAP(object sender, EventArgs args)
        {
            this.SelectPort(this.butPortIMAP, ref this.portIMAP);
        }

        private void OnSelectPortSMTP(object sender, EventArgs args)
        {
            this.SelectPort(this.butPortSMTP, ref this.portSMTP);
        }

        /// <summary>
        /// Passes the POP3 button and port field to the shared generator routine; the IMAP and SMTP
        /// handlers below do the same with their own pair.
        /// </summary>
        private void OnPortGeneratorPOP3(object sender, EventArgs args)
        {
            GeneratePort(butPortPOP3, ref this.portPOP3);
        }

        private void OnPortGeneratorIMAP(object sender, EventArgs args)
        {
            GeneratePort(butPortIMAP, ref this.portIMAP);
        }

        private void OnPortGeneratorSMTP(object sender, EventArgs args)
        {
            this.GeneratePort(butPortSMTP, ref this.portSMTP);
        }
    }
}
