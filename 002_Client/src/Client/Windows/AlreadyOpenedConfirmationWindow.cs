/*
 * Warns that a connection is already open and shows who opened it, from which machine and session,
 * and since when, so the user can continue or cancel. The caller fills the fields through the
 * string properties, which read and write the widgets directly. The caller then reads the choice
 * from the response: Ok for Continue, Cancel for Cancel. A session-log tab is added only for users
 * who hold the SessionLog right.
 */
using Client.Views;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;

namespace Client.Windows
{
    public class AlreadyOpenedConfirmationWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Image imgConnection;
        [Builder.Object] private readonly Notebook tabControl;
        [Builder.Object] private readonly TextView txtComment;
        [Builder.Object] private readonly Entry txtConnectionUser;
        [Builder.Object] private readonly Entry txtDatabaseUsername;
        [Builder.Object] private readonly Entry txtMachineName;
        [Builder.Object] private readonly Entry txtOpenedSince;
        [Builder.Object] private readonly Entry txtSessionName;
        [Builder.Object] private readonly Entry txtUsername;
        
        private Connection Connection { get; }

        /// <summary>
        /// Stays null when the user lacks the SessionLog right.
        /// </summary>
        private ConnectionLogListView logList;

        public AlreadyOpenedConfirmationWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private AlreadyOpenedConfirmationWindow(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.Connection = connection;

            this.imgConnection.Pixbuf = (Pixbuf)this.Connection.LargeImage;

            if (SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.SessionLog))
            {
                this.logList = new ConnectionLogListView(this.Connection);
                // Inserted at index 1, directly after the notebook's first page.
                this.tabControl.InsertPage(this.logList, new Label(UIResources.lblLogs), 1);
            }
        }

        /// <summary>
        /// Multi-line comment held in the TextView's buffer; setting it replaces the whole buffer
        /// text.
        /// </summary>
        public string Comment
        {
            get => this.txtComment.Buffer.Text;
            set => this.txtComment.Buffer.Text = value;
        }

        /// <summary>
        /// Like the properties that follow, this has no storage of its own: the value lives only in
        /// its entry widget, so reading it returns whatever the user has typed.
        /// </summary>
        public string ConnectionUser
        {
            get => this.txtConnectionUser.Text;
            set => this.txtConnectionUser.Text = value;
        }

        public string DatabaseUsername
        {
            get => this.txtDatabaseUsername.Text;
            set => this.txtDatabaseUsername.Text = value;
        }

        public string MachineName
        {
            get => this.txtMachineName.Text;
            set => this.txtMachineName.Text = value;
        }

        public string OpenedSince
        {
            get => this.txtOpenedSince.Text;
            set => this.txtOpenedSince.Text = value;
        }

        public string Session
        {
            get => this.txtSessionName.Text;
            set => this.txtSessionName.Text = value;
        }

        public string UserName
        {
            get => this.txtUsername.Text;
            set => this.txtUsername.Text = value;
        }

        private void OnCancel(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnContinue(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
