using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows.Management
{
    /// <summary>
    /// The users of the data source, each ticked when it belongs to the security group. Ok saves
    /// the group list of every user whose tick changed; Cancel changes nothing.
    /// </summary>
    public class SecurityGroupInfoAssignWindow : Dialog
    {
        private const int COLUMN_MEMBER = 0;
        private const int COLUMN_NAME = 1;
        private const int COLUMN_USER = 2;

        private readonly GroupInfoEntity groupInfo;
        private readonly ListStore storeUsers = new ListStore(typeof(bool), typeof(string), typeof(UserEntity));

        public SecurityGroupInfoAssignWindow(ISecurityManager manager, GroupInfoEntity groupInfo)
        {
            this.groupInfo = groupInfo;
            Title = groupInfo.Name;
            Modal = true;
            TransientFor = UIManager.GetCurrentModalWindow();
            SetDefaultSize(400, 500);

            foreach (var user in UserManager.GetAllUsers() ?? new UserEntity[0])
            {
                storeUsers.AppendValues(IsMember(user), user.Name, user);
            }

            var toggle = new CellRendererToggle();
            toggle.Toggled += OnMemberToggled;

            var tvUsers = new TreeView(storeUsers);
            tvUsers.AppendColumn(string.Empty, toggle, "active", COLUMN_MEMBER);
            tvUsers.AppendColumn(UIResources.lblUserName, new CellRendererText(), "text", COLUMN_NAME);

            var scrolled = new ScrolledWindow { ShadowType = ShadowType.In };
            scrolled.Add(tvUsers);
            ContentArea.PackStart(scrolled, true, true, 0);

            AddButton(UIResources.butCancel, ResponseType.Cancel);
            AddButton(UIResources.butOk, ResponseType.Ok);
            Response += OnResponse;

            ShowAll();
        }

        private bool IsMember(UserEntity user)
        {
            return SecurityManager.GetUserGroupInfos(user.ID).Contains(groupInfo.ID);
        }

        private void OnMemberToggled(object sender, ToggledArgs args)
        {
            if (storeUsers.GetIterFromString(out var iter, args.Path))
            {
                storeUsers.SetValue(iter, COLUMN_MEMBER, !(bool)storeUsers.GetValue(iter, COLUMN_MEMBER));
            }
        }

        private void OnResponse(object sender, ResponseArgs args)
        {
            if (args.ResponseId != ResponseType.Ok || !storeUsers.GetIterFirst(out var iter))
            {
                return;
            }

            do
            {
                var user = (UserEntity)storeUsers.GetValue(iter, COLUMN_USER);
                var member = (bool)storeUsers.GetValue(iter, COLUMN_MEMBER);
                var groups = SecurityManager.GetUserGroupInfos(user.ID, false);
                if (member == groups.Contains(groupInfo.ID))
                {
                    continue;
                }

                var newGroups = member ? groups.Concat(new[] { groupInfo.ID }).ToArray() : groups.Where(id => id != groupInfo.ID).ToArray();
                UserManager.SaveUser(user, true, null, null, newGroups, SaveUserElement.Groups);
            }
            while (storeUsers.IterNext(ref iter));
        }
    }
}
