/*
 * Collects a support request: e-mail, subject, company, name, details and two opt-in check boxes.
 * The caller sets IncludeInfo, passes an EmailInfo to LoadInControls, runs the dialog and then
 * calls SaveFromControls, which writes the controls back into that same object. OK closes the
 * dialog only once the required fields pass validation. The OK button stays disabled while the
 * e-mail is empty.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;

namespace Client.Windows.RDMO
{
    public class RDMOSendSupportMessageWindow : BaseModalDialog
    {
        #region Fields
        #region Button
        [Builder.Object] Button butOk;
        #endregion

        #region CheckButton
        [Builder.Object] CheckButton chkSendDataSourceInformation;
        [Builder.Object] CheckButton chkSendDiagnosticInformation;
        #endregion

        #region Entry
        [Builder.Object] Entry txtCompanyName;
        [Builder.Object] Entry txtSubject;
        [Builder.Object] Entry txtEmail;
        [Builder.Object] Entry txtName;
        #endregion

        #region TextView
        [Builder.Object] TextView tvDetails;
        #endregion

        EmailInfo emailInfo;
        #endregion

        #region Constructor
        public RDMOSendSupportMessageWindow() : this(BuilderHelper.CreateBuilder()) { }
        RDMOSendSupportMessageWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Must be set before LoadInControls, which shows or hides the two check boxes from it.
        /// </summary>
        public bool IncludeInfo { get; set; }
        /// <summary>
        /// Both Send properties are true only when their box is checked and IncludeInfo is set.
        /// </summary>
        public bool SendDataSourceInfo { get { return this.chkSendDataSourceInformation.Active && IncludeInfo; } }
        public bool SendDiagnostic { get { return this.chkSendDiagnosticInformation.Active && IncludeInfo; } }
        #endregion

        public void LoadInControls(EmailInfo info)
        {
            // Keeps the object so SaveFromControls can write into it, so this must run before
            // SaveFromControls.
            this.emailInfo = info;
            this.txtEmail.Text = info.Email;
            if (string.IsNullOrEmpty(this.emailInfo.CompanyName))
            {
                // A null company is stored back as empty so the split test below can run.
                this.emailInfo.CompanyName = string.Empty;
            }
            // A slash after the first character splits at the first slash, so 'Acme/John' fills
            // company 'Acme' and name 'John'. Otherwise the whole value goes to company and the
            // name entry is left as it was.
            if (this.emailInfo.CompanyName.IndexOf('/') > 0)
            {
                this.txtCompanyName.Text = this.emailInfo.CompanyName.Split(new char[] { '/' }, 2)[0];
                this.txtName.Text = this.emailInfo.CompanyName.Split(new char[] { '/' }, 2)[1];
            }
            else
            {
                this.txtCompanyName.Text = this.emailInfo.CompanyName;
            }

            this.tvDetails.Buffer.Text = this.emailInfo.Message;
            this.txtSubject.Text = this.emailInfo.Subject;
            SetControlStates();
        }
        public EmailInfo SaveFromControls()
        {
            this.emailInfo.Email = this.txtEmail.Text;
            this.emailInfo.Subject = this.txtSubject.Text;
            // Joins company and name as 'company/name' when both are set, or else uses whichever
            // one is set. When both are empty, CompanyName keeps its value.
            if (!string.IsNullOrEmpty(this.txtCompanyName.Text) && !string.IsNullOrEmpty(this.txtName.Text))
            {
                this.emailInfo.CompanyName = (this.txtCompanyName.Text + "/" + this.txtName.Text).Trim();
            }
            else if (!string.IsNullOrEmpty(this.txtCompanyName.Text) && string.IsNullOrEmpty(this.txtName.Text))
            {
                this.emailInfo.CompanyName = this.txtCompanyName.Text.Trim();
            }
            else if (string.IsNullOrEmpty(this.txtCompanyName.Text) && !string.IsNullOrEmpty(this.txtName.Text))
            {
                this.emailInfo.CompanyName = this.txtName.Text.Trim();
            }
            // Details are stored with the <br/> prefix and StringUtils.ReplaceEnterForWeb applied;
            // empty details become an empty string.
            this.emailInfo.Message = AdaptDetailsForWeb(tvDetails.Buffer.Text);

            return this.emailInfo;
        }
        static string AdaptDetailsForWeb(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return "<br/>" + StringUtils.ReplaceEnterForWeb(text);
        }
        /// <summary>
        /// Checks e-mail presence, e-mail format, subject and details in that order. The first
        /// failure shows its message and moves focus to its control.
        /// </summary>
        bool CanSaveFromControls()
        {
            if (string.IsNullOrEmpty(this.txtEmail.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheEmailIsRequired);
                this.txtEmail.GrabFocus();
                return false;
            }

            if (!ValidationHelper.IsValidEmail(this.txtEmail.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheEmailIsInvalid);
                this.txtEmail.GrabFocus();
                return false;
            }

            if (string.IsNullOrEmpty(this.txtSubject.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.ASubjectIsRequired);
                this.txtSubject.GrabFocus();
                return false;
            }

            if (string.IsNullOrEmpty(this.tvDetails.Buffer.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.AMessageIsRequired);
                this.tvDetails.GrabFocus();
                return false;
            }

            return true;
        }

        #region Events
        void OnEmailChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }
        void OnOk(object sender, EventArgs args)
        {
            if (!CanSaveFromControls())
            {
                return;
            }
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
        #endregion

        #region Private Methods
        void SetControlStates()
        {
            this.chkSendDataSourceInformation.Visible = IncludeInfo;
            this.chkSendDiagnosticInformation.Visible = IncludeInfo;

            // OK is clickable once any e-mail text exists; full validation waits for OnOk.
            this.butOk.Sensitive = !string.IsNullOrEmpty(txtEmail.Text);
        }
        #endregion
    }
}
