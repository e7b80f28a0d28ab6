/*
 * Prompts for check-out settings for a connection: it shows the connection name with its variables
 * replaced, takes a comment and an optional expiration in minutes, and seeds the expiration from
 * the data source's auto check-in setting.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Windows
{
    public class CheckOutSettingsPromptWindow : BaseModalDialog
    {
        [Builder.Object] private readonly CheckButton chkAutomaticCheckInAfter;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly SizeGroup sgName;
        [Builder.Object] private readonly SpinButton spinCheckoutTime;

        [Builder.Object] private readonly TextView txtComment;

        public CheckOutSettingsPromptWindow(Connection connection) :
            this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private CheckOutSettingsPromptWindow(Connection connection, Builder builder)
            : base(builder.GetRawOwnedObject("AboutWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            txtName.Text = VariableManager.ReplaceVariables(connection.Name, connection);

            // When auto check-in is off, the check box and spin button keep their builder
            // defaults.
            if (ConnectionManager.DataSourceSettings.IsAutoCheckIn)
            {
                chkAutomaticCheckInAfter.Active = true;
                spinCheckoutTime.Value = ConnectionManager.DataSourceSettings.AutoCheckInAfter;
            }
        }

        /// <summary>
        /// Yields an empty string instead of a null or empty buffer text.
        /// </summary>
        public string Comment => string.IsNullOrEmpty(txtComment.Buffer.Text) ? string.Empty : txtComment.Buffer.Text;

        /// <summary>
        /// Returns -1 when the spin button is insensitive or not positive; for example, a value of
        /// 30 while sensitive gives 30 and a value of 0 gives -1.
        /// </summary>
        public int ExpirationMinutes => spinCheckoutTime.Sensitive && spinCheckoutTime.Value > 0
            ? spinCheckoutTime.ValueAsInt
            : -1;

        private void tv(Widget widget)
        {
            widget.Visible = !string.IsNullOrEmpty(this.txtName.Text);
        }
    }
}
