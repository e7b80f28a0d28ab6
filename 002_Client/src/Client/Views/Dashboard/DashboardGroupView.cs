/*
 * Builds the dashboard panel for a group. It has the same layout as the data entry panel, but its
 * action list holds only open session, close session, add entry and edit. The constructor wires
 * the builder widgets, then places the action list and an Overview/Logs secondary view.
 * SetConnectionInfo fills the header, and SetControlState refreshes the buttons against the main
 * form's tree source.
 */
using System.Collections.Generic;
using Client.Enums;
using Client.Helpers;
using Client.Views.Controls.Dashboard;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Views.Dashboard
{
    public class DashboardGroupView : BaseDashboardView
    {
        [Builder.Object] private readonly Paned splitView;
        [Builder.Object] private readonly Viewport actionContainer;
        [Builder.Object] private readonly Image connectionImage;
        [Builder.Object] private readonly Label connectionName;

        private readonly DashboardActionList actionList;

        public DashboardGroupView()
            : this(BuilderHelper.CreateBuilder())
        {
        }

        private DashboardGroupView(Builder builder)
            : base(builder.GetRawOwnedObject("MainView"))
        {
            // Autoconnect must come first so the Builder.Object fields are set before they are
            // used.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            DashboardName = GetType().Name;

            // Four actions only; this list is passed unchanged to the action list below.
            AllowedActions = new List<DashboardActionType>
            {
                DashboardActionType.OPEN_SESSION,
                DashboardActionType.CLOSE_SESSION,
                DashboardActionType.ADD_ENTRY,
                DashboardActionType.EDIT_SESSION
            };

            actionList = new DashboardActionList(AllowedActions);

            SecondaryView = new DashboardSecondaryView(new List<DashboardViewsOption>
            {
                DashboardViewsOption.OVERVIEW,
                DashboardViewsOption.LOGS,
            });

            actionContainer.Add(actionList);
            splitView.Add2(SecondaryView);

            ShowAll();
        }

        public override void SetConnectionInfo(Connection connection)
        {
            if (connection == null)
            {
                // A null connection returns early and the header keeps its previous image and
                // name.
                return;
            }

            connectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            connectionName.Text = connection.Name;
        }

        public override void SetControlState()
        {
            // The source is set before the refresh so the button state follows the tree source
            // current at call time.
            actionList.Source = UIManager.FrmMain.TreeSource;
            actionList.RefreshActionButtons();
        }
    }
}
