using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// The user name, domain and password of an RDP gateway, edited on a copy of the entry:
    /// Apply gives the copy (Connection) with them, Cancel leaves the entry as it was.
    /// </summary>
    public class GatewayCredentialsWindow : Dialog
    {
        private readonly Entry txtUserName = new Entry();
        private readonly Entry txtDomain = new Entry();
        private readonly Entry txtPassword = new Entry { Visibility = false, ActivatesDefault = true };

        public GatewayCredentialsWindow(Connection connection)
        {
            Connection = connection.Clone();
            Title = UIResources.gbCredentials;
            Modal = true;
            TransientFor = UIManager.GetCurrentModalWindow();

            txtUserName.Text = Connection.RDP.GatewayUserName ?? string.Empty;
            txtDomain.Text = Connection.RDP.GatewayDomain ?? string.Empty;
            txtPassword.Text = Connection.RDP.GatewayPassword ?? string.Empty;

            var grid = new Grid { RowSpacing = 6, ColumnSpacing = 12, BorderWidth = 12 };
            grid.Attach(new Label(UIResources.lblUserName) { Xalign = 0 }, 0, 0, 1, 1);
            grid.Attach(txtUserName, 1, 0, 1, 1);
            grid.Attach(new Label(UIResources.lblDomain) { Xalign = 0 }, 0, 1, 1, 1);
            grid.Attach(txtDomain, 1, 1, 1, 1);
            grid.Attach(new Label(UIResources.lblPassword) { Xalign = 0 }, 0, 2, 1, 1);
            grid.Attach(txtPassword, 1, 2, 1, 1);
            ContentArea.PackStart(grid, true, true, 0);

            AddButton(UIResources.butCancel, ResponseType.Cancel);
            AddButton(UIResources.butOk, ResponseType.Apply);
            DefaultResponse = ResponseType.Apply;
            Response += OnResponse;

            ShowAll();
        }

        /// <summary>
        /// The copy of the entry; it holds the typed credentials once Apply is chosen.
        /// </summary>
        public Connection Connection { get; }

        private void OnResponse(object sender, ResponseArgs args)
        {
            if (args.ResponseId != ResponseType.Apply)
            {
                return;
            }

            Connection.RDP.GatewayUserName = txtUserName.Text;
            Connection.RDP.GatewayDomain = txtDomain.Text;
            Connection.RDP.GatewayPassword = txtPassword.Text;
        }
    }
}
