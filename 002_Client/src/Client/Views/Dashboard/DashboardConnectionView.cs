/*
 * Dashboard panel for a connection entry, built from a builder layout. The constructor binds the
 * layout fields and fixes the permitted actions. It then puts an action list in the action
 * container and an overview/logs secondary view in the second pane of the split. SetConnectionInfo
 * fills the header image and name. SetControlState points the action list at the main form's tree
 * source and refreshes its buttons.
 */
using System;
using System.Collections.Generic;
using Client.Enums;
using Client.Helpers;
using Client.Views.Controls.Dashboard;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Dashboard
{
    public class DashboardConnectionView : BaseDashboardView
    {
        #region Child Control Declarations
        
        [Builder.Object] private readonly Paned splitView ;
        [Builder.Object] private readonly Viewport actionContainer;
        [Builder.Object] private readonly Image connectionImage;
        [Builder.Object] private readonly Label connectionName;
        #endregion

        #region Child Controls
        
        private readonly DashboardActionList actionList;

        #endregion

        #region Constructors
        
        /// <summary>
        /// The public constructor makes a fresh builder, so each instance gets its own widget tree
        /// from the layout.
        /// </summary>
        public DashboardConnectionView() : this(BuilderHelper.CreateBuilder()) { }
        
        /// <summary>
        /// The base box wraps the layout's "MainView" object. Autoconnect must run before any
        /// [Builder.Object] field is used, because it is what assigns those fields.
        /// </summary>
        private DashboardConnectionView(Builder builder): base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            this.Translate();
            
            // Yields the runtime type name, here "DashboardConnectionView", so a subclass would
            // report its own name instead.
            DashboardName = this.GetType().Name;
            // Eleven actions, the widest set of the three dashboards. The action list is built
            // from this list, so an action left out here has no button on this panel.
            AllowedActions = new List<DashboardActionType>()
            {
                DashboardActionType.OPEN_SESSION,
                DashboardActionType.CLOSE_SESSION,
                DashboardActionType.CHECK_IN,
                DashboardActionType.CHECK_OUT,
                DashboardActionType.ADD_ENTRY,
                DashboardActionType.EDIT_SESSION,
                DashboardActionType.REVOKE_TEMPORARY_ACCESS,
                DashboardActionType.COPY_USERNAME_PASSWORD,
                DashboardActionType.COPY_USERNAME,
                DashboardActionType.COPY_PASSWORD,
                DashboardActionType.COPY_DOMAIN
            };
            actionList = new DashboardActionList(AllowedActions);

            // The secondary view offers only the overview and logs pages.
            var secondaryViews = new List<DashboardViewsOption> { DashboardViewsOption.OVERVIEW, DashboardViewsOption.LOGS };
            SecondaryView = new DashboardSecondaryView(secondaryViews);
            
            actionContainer.Add(actionList);
            // The secondary view goes into the second pane of the split, with the header and
            // actions in the first.
            splitView.Add2(SecondaryView);
            
            ShowAll();
        }
        
        #endregion
        
        public override void SetConnectionInfo(Connection connection)
        {
            // A null connection leaves the previous image and name on screen.
            if (connection == null) 
                return;
            
            connectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            connectionName.Text = connection.Name;
        }

        public override void SetControlState()
        {
            // The source is read from the main form on every call, so the refresh below works
            // against the tree source current at that moment.
            actionList.Source = UIManager.FrmMain.TreeSource;
            actionList.RefreshActionButtons();
        }
    }
}
