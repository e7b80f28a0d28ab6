using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows.Management
{
    /// <summary>
    /// The name and description of a security group, written into the group on Ok (the caller
    /// saves it through the security manager). Ok needs a name.
    /// </summary>
    public class SecurityGroupInfoWindow : Dialog
    {
        private readonly GroupInfoEntity groupInfo;
        private readonly Entry txtName = new Entry { ActivatesDefault = true };
        private readonly Entry txtDescription = new Entry { ActivatesDefault = true };

        public SecurityGroupInfoWindow(ISecurityManager manager, GroupInfoEntity groupInfo)
        {
            this.groupInfo = groupInfo;
            Title = UIResources.gbSecurityGroup;
            Modal = true;
            TransientFor = UIManager.GetCurrentModalWindow();

            txtName.Text = groupInfo.Name ?? string.Empty;
            txtDescription.Text = groupInfo.Description ?? string.Empty;

            var grid = new Grid { RowSpacing = 6, ColumnSpacing = 12, BorderWidth = 12 };
            grid.Attach(new Label(UIResources.lblName) { Xalign = 0 }, 0, 0, 1, 1);
            grid.Attach(txtName, 1, 0, 1, 1);
            grid.Attach(new Label(UIResources.lblDescription) { Xalign = 0 }, 0, 1, 1, 1);
            grid.Attach(txtDescription, 1, 1, 1, 1);
            ContentArea.PackStart(grid, true, true, 0);

            AddButton(UIResources.butCancel, ResponseType.Cancel);
            AddButton(UIResources.butOk, ResponseType.Ok);
            DefaultResponse = ResponseType.Ok;
            Response += OnResponse;

            // Ok is offered only once the group has a name.
            txtName.Changed += (sender, args) => SetResponseSensitive(ResponseType.Ok, !string.IsNullOrWhiteSpace(txtName.Text));
            SetResponseSensitive(ResponseType.Ok, !string.IsNullOrWhiteSpace(txtName.Text));

            ShowAll();
        }

        private void OnResponse(object sender, ResponseArgs args)
        {
            if (args.ResponseId != ResponseType.Ok)
            {
                return;
            }

            groupInfo.Name = txtName.Text.Trim();
            groupInfo.Description = txtDescription.Text;
        }
    }
}
