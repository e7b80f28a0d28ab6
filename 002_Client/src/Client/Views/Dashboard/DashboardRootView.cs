/*
 * Builds the dashboard for the root of the tree. It uses two action lists: one for adding items
 * and for vault settings, and one for system settings only. Both lists are stacked vertically in
 * one box inside the action container. The secondary view has only the root overview tab, with no
 * logs. SetControlState gives the main list the tree source and refreshes both lists.
 */
using System.Collections.Generic;
using Client.Enums;
using Client.Helpers;
using Client.Views.Controls.Dashboard;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Views.Dashboard
{
    public class DashboardRootView : BaseDashboardView
    {
        [Builder.Object] private readonly Paned splitView;
        [Builder.Object] private readonly Viewport actionContainer;

        private readonly DashboardActionList actionList;
        private readonly DashboardActionList adminList;

        public DashboardRootView()
            : this(BuilderHelper.CreateBuilder())
        {
        }

        private DashboardRootView(Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            DashboardName = GetType().Name;

            AllowedActions = new List<DashboardActionType>
            {
                DashboardActionType.ADD_ENTRY,
                DashboardActionType.ADMIN_VAULT_SETTINGS,
                DashboardActionType.ADD_SESSION,
                DashboardActionType.ADD_FOLDER,
                DashboardActionType.ADD_DATA_ENTRY,
                DashboardActionType.ADD_CREDENTIALS
            };

            // Admin actions get their own list so they appear as a separate row below the regular
            // actions.
            AllowedAdminActions = new List<DashboardActionType>
            {
                DashboardActionType.ADMIN_SYSTEM_SETTINGS
            };

            actionList = new DashboardActionList(AllowedActions);
            // MaxChildrenPerLine is raised to 10 for the admin list only; the main list keeps its
            // default.
            adminList = new DashboardActionList(AllowedAdminActions)
            {
                MaxChildrenPerLine = 10
            };

            // Only ROOT_OVERVIEW is requested, so the secondary view shows a single overview tab
            // and no logs tab.
            SecondaryView = new DashboardSecondaryView(new List<DashboardViewsOption>
            {
                DashboardViewsOption.ROOT_OVERVIEW
            });

            // actionList and adminList are stacked in one box inside the container.
            var actionBox = new Box(Orientation.Vertical, 0);
            // With expand and fill false, each list keeps its natural height at the top of the box
            // instead of stretching.
            actionBox.PackStart(actionList, false, false, 0);
            actionBox.PackStart(adminList, false, false, 0);
            actionContainer.Add(actionBox);
            splitView.Add2(SecondaryView);

            ShowAll();
        }

        /// <summary>
        /// Set once in the constructor; the getter-only property cannot be replaced afterwards.
        /// </summary>
        private List<DashboardActionType> AllowedAdminActions { get; }

        public override void SetControlState()
        {
            actionList.Source = UIManager.FrmMain.TreeSource;
            actionList.RefreshActionButtons();
            adminList.RefreshActionButtons();
        }
    }
}
