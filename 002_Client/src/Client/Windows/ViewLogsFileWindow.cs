/*
 * Collects company, name, email and a message in a modal dialog, working on the EmailInfo passed
 * in and changing it in place. The constructor splits a stored "company/name" value into its two
 * parts, fills the entries, and shows either the given body or the stored message. OK validates
 * the email, copies the fields back into emailInfo and answers Accept. The caller then reads
 * EmailInfo, which joins company and name with a slash again and converts the message for the web.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Daldevel.Utils;

namespace Client.Windows
{
    public class ViewLogsFileWindow : BaseModalDialog
    {
#pragma warning disable CS0649
#pragma warning disable CS0169

        [Builder.Object] private readonly Entry txtCompany;
        [Builder.Object] private readonly Entry txtEmail;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly TextView txtViewDetails;
        /// <summary>
        /// The caller's own object; every field is written straight into it.
        /// </summary>
        private EmailInfo emailInfo;

        public ViewLogsFileWindow(EmailInfo emailInfo, string body, Core.IWindow window) : this(emailInfo, body, window, BuilderHelper.CreateBuilder())
        {
        }

        private ViewLogsFileWindow(EmailInfo emailInfo, string body, Core.IWindow window, Builder builder) : base(builder.GetRawOwnedObject("Main"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            EmailInfo = emailInfo;
            // Only a slash after the first character splits: "Dept/User" gives company "Dept" and
            // name "User", while "/User" stays whole. The split count of 2 keeps later slashes in
            // the name, so "A/B/C" gives name "B/C".
            if (this.emailInfo.CompanyName.IndexOf('/') > 0)
            {
                string[] parts = this.emailInfo.CompanyName.Split(new[] { '/' }, 2);
                this.emailInfo.CompanyName = parts[0];
                this.emailInfo.Name = parts[1];
            }

            txtCompany.Text = StringUtils.NullToEmpty(this.emailInfo.CompanyName);
            txtName.Text = StringUtils.NullToEmpty(this.emailInfo.Name);
            txtEmail.Text = StringUtils.NullToEmpty(this.emailInfo.Email);

            // An empty body keeps any message already in emailInfo, shown in the text view that
            // OK reads it back from.
            if (!string.IsNullOrEmpty(body))
            {
                this.emailInfo.Message = body;
                txtViewDetails.Buffer.Text = body;
            }
            else
            {
                txtViewDetails.Buffer.Text = StringUtils.NullToEmpty(this.emailInfo.Message);
            }

            lblTitle.Text = UIResources.FrmRDMOSendDBSchemaMessage_WizardTitle;
        }

        /// <summary>
        /// Each read normalizes in place. The email is trimmed. With both company and name set,
        /// CompanyName becomes the trimmed "Company/Name"; with only one set, that value is stored
        /// trimmed in CompanyName. Name is left as it is, and the message is passed through
        /// AdaptDetailsForWeb.
        /// </summary>
        public EmailInfo EmailInfo
        {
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
            private set => emailInfo = value;
        }

        /// <summary>
        /// Null or empty text becomes an empty string; otherwise the result is a leading
        /// &lt;br/&gt; tag followed by the text with its line breaks converted by StringUtils.
        /// </summary>
        private static string AdaptDetailsForWeb(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            return "<br/>" + StringUtils.ReplaceEnterForWeb(text);
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Nothing is copied and the dialog stays open unless the email passes both checks.
            if (CanSaveFromControls())
            {
                emailInfo.Email = txtEmail.Text;
                emailInfo.Name = txtName.Text;
                emailInfo.CompanyName = txtCompany.Text;
                emailInfo.Message = txtViewDetails.Buffer.Text;
                Respond(ResponseType.Accept);
                Hide();
            }
        }

        /// <summary>
        /// Emptiness is checked first, so a blank field gets the required message rather than the
        /// invalid one; each failure shows a single message.
        /// </summary>
        private bool CanSaveFromControls()
        {
            if (string.IsNullOrEmpty(txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheEmailIsRequired);
                return false;
            }

            if (!ValidationHelper.IsValidEmail(txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheEmailIsInvalid);
                return false;
            }

            return true;
        }
    }
}
