/*
 * Dashboard panel for a credential entry, built from a builder layout like the connection panel.
 * It differs mainly in its action set: VIEW_PASSWORD is included, and there is no open or close
 * session, add entry or revoke access. The header, the overview/logs secondary view and the
 * control refresh follow the same steps.
 */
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
    public class DashboardCredentialView : BaseDashboardView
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

        public DashboardCredentialView() : this(BuilderHelper.CreateBuilder()) { }

        /// <summary>
        /// Autoconnect assigns the [Builder.Object] fields from the "MainView" layout, so it has to
        /// come before they are touched below.
        /// </summary>
        private DashboardCredentialView(Builder builder): base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            this.Translate();
            
            // Evaluates to "DashboardCredentialView".
            DashboardName = this.GetType().Name;
            // Eight actions, centred on viewing and copying secrets plus check-in and check-out.
            // The action list below is built from exactly this list.
            AllowedActions = new List<DashboardActionType>
            {
                DashboardActionType.VIEW_PASSWORD,
                DashboardActionType.CHECK_IN,
                DashboardActionType.CHECK_OUT,
                DashboardActionType.EDIT_SESSION,
                DashboardActionType.COPY_USERNAME_PASSWORD,
                DashboardActionType.COPY_USERNAME,
                DashboardActionType.COPY_PASSWORD,
                DashboardActionType.COPY_DOMAIN
            };
            actionList = new DashboardActionList(AllowedActions);
            
            var secondaryViews = new List<DashboardViewsOption> { DashboardViewsOption.OVERVIEW, DashboardViewsOption.LOGS };
            SecondaryView = new DashboardSecondaryView(secondaryViews);
            
            actionContainer.Add(actionList);
            // The second pane of the split holds the overview/logs secondary view.
            splitView.Add2(SecondaryView);
            
            ShowAll();
        }
        
        #endregion
        
        public override void SetConnectionInfo(Connection connection)
        {
            // Null input keeps whatever header was shown before.
            if (connection == null) 
                return;
            
            // The header still uses the controls named for connections, filled from the entry's
            // large image and name.
            connectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            connectionName.Text = connection.Name;
        }
        
        public override void SetControlState()
        {
            // Assigning the main form's current tree source first means the refresh reflects that
            // source rather than an earlier one.
            actionList.Source = UIManager.FrmMain.TreeSource;
            actionList.RefreshActionButtons();
        }
    }
}
