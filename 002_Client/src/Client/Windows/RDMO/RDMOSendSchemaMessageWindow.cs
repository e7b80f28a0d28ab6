/*
 * Lets the user confirm company, name, e-mail and message before a database schema message is
 * sent. The constructor splits a combined 'company/name' value into two fields and fills the
 * controls. OK checks the e-mail and copies the controls back into the same EmailInfo. The
 * EmailInfo getter then joins company and name again and prepares the message for web display. The
 * dialog answers Accept on OK and Cancel on cancel.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using Core;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Client.Windows.RDMO
{
    public class RDMOSendSchemaMessageWindow : BaseModalDialog
    {
        #region Fields
        #region Entry
        [Builder.Object] Entry txtCompany;
        [Builder.Object] Entry txtEmail;
        [Builder.Object] Entry txtName;
        #endregion

        #region Label
        [Builder.Object] Label lblTitle;
        #endregion

        #region TextView
        [Builder.Object] TextView txtViewDetails;
        #endregion

        EmailInfo emailInfo;
        #endregion
        #region Constructor
        public RDMOSendSchemaMessageWindow(EmailInfo emailInfo, string body, IWindow window) : this(emailInfo, body, window, BuilderHelper.CreateBuilder()) { }
        RDMOSendSchemaMessageWindow(EmailInfo emailInfo, string body, IWindow window, Builder builder) : base(builder.GetRawOwnedObject("RDMOSendSchemaMessageView"))
        {
            builder.Autoconnect(this);
            this.Translate();

            this.EmailInfo = emailInfo;
            // Splits only when a slash comes after the first character, and only at the first
            // slash: 'Acme/John/IT' gives company 'Acme' and name 'John/IT'.
            if (this.emailInfo.CompanyName.IndexOf('/') > 0)
            {
                var nameSplit = this.emailInfo.CompanyName.Split(new char[] { '/' }, 2);
                this.emailInfo.CompanyName = nameSplit[0];
                this.emailInfo.Name = nameSplit[1];
            }
            this.txtCompany.Text = StringUtils.NullToEmpty(this.emailInfo.CompanyName);
            this.txtName.Text = StringUtils.NullToEmpty(this.emailInfo.Name);
            this.txtEmail.Text = StringUtils.NullToEmpty(this.emailInfo.Email);
            // An empty body keeps the existing Message, shown in the text view that OK reads it
            // back from.
            if (!string.IsNullOrEmpty(body))
            {
                this.emailInfo.Message = body;
                this.txtViewDetails.Buffer.Text = body;
            }
            else
            {
                this.txtViewDetails.Buffer.Text = StringUtils.NullToEmpty(this.emailInfo.Message);
            }

            this.lblTitle.Text = UIResources.FrmRDMOSendDBSchemaMessage_WizardTitle;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Each read rewrites the shared object in place and repeats every step. It trims Email,
        /// joins company and name back as 'company/name', makes a lone name the company and adds
        /// the web prefix to the message.
        /// </summary>
        public EmailInfo EmailInfo {
            get
            {
                emailInfo.Email = StringUtils.NullToEmpty(emailInfo.Email).Trim();

                if (!string.IsNullOrEmpty(emailInfo.CompanyName) && !string.IsNullOrEmpty(emailInfo.Name))
                {
                    emailInfo.CompanyName = (emailInfo.CompanyName + "/" + emailInfo.Name).Trim();
                }
                else if (!string.IsNullOrEmpty(emailInfo.CompanyName) && string.IsNullOrEmpty(emailInfo.Name))
                {
                    emailInfo.CompanyName = emailInfo.CompanyName.Trim();
                }
                else if (string.IsNullOrEmpty(emailInfo.CompanyName) && !string.IsNullOrEmpty(emailInfo.Name))
                {
                    emailInfo.CompanyName = emailInfo.Name.Trim();
                }
                emailInfo.Message = AdaptDetailsForWeb(emailInfo.Message);
                return emailInfo;
            }
            private set {
                this.emailInfo = value;
            }
        }
        #endregion
        static string AdaptDetailsForWeb(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            // Non-empty text is passed through StringUtils.ReplaceEnterForWeb and prefixed with
            // <br/>; empty or null text becomes an empty string.
            return "<br/>" + StringUtils.ReplaceEnterForWeb(text);
        }
        #region Events
        void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }
        void OnOk(object sender, EventArgs args)
        {
            // Fields are copied as typed; trimming and joining happen later in the EmailInfo
            // getter.
            if (CanSaveFromControls())
            {
                this.emailInfo.Email = this.txtEmail.Text;
                this.emailInfo.Name = this.txtName.Text;
                this.emailInfo.CompanyName = this.txtCompany.Text;
                this.emailInfo.Message = txtViewDetails.Buffer.Text;

                // Answers Accept rather than Ok, so callers must test for Accept.
                this.Respond(ResponseType.Accept);
                this.Hide();
            }
        }
        #endregion

        bool CanSaveFromControls()
        {
            // Checks run in order and stop at the first failure, showing its message: first a
            // missing e-mail, then one that ValidationHelper rejects.
            if (string.IsNullOrEmpty(this.txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheEmailIsRequired);
                return false;
            }

            if (!ValidationHelper.IsValidEmail(this.txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheEmailIsInvalid);
                return false;
            }

            return true;
        }
    }
}
