/*
 * Dashboard panel for a document entry, with the same layout and wiring as the other dashboard
 * panels. Its seven actions add saving the document under another name and updating it. It drops
 * close session, revoke access and every copy action. The header, the overview/logs secondary view
 * and the button refresh work as in the sibling panels.
 */
using Client.Enums;
using Client.Helpers;
using Client.Views.Controls.Dashboard;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using System.Collections.Generic;

namespace Client.Views.Dashboard
{
    public class DashboardDocumentView : BaseDashboardView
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
        
        public DashboardDocumentView() : this(BuilderHelper.CreateBuilder()) { }
        
        /// <summary>
        /// Autoconnect must run first, since it is what fills the [Builder.Object] fields used
        /// further down.
        /// </summary>
        private DashboardDocumentView(Builder builder): base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            this.Translate();
            
            // Evaluates to "DashboardDocumentView".
            DashboardName = this.GetType().Name;
            // Only these seven actions get buttons. SAVE_DOCUMENT_AS and UPDATE_DOCUMENT appear on
            // no other dashboard here.
            AllowedActions = new List<DashboardActionType>()
            {
                DashboardActionType.OPEN_SESSION,
                DashboardActionType.CHECK_IN,
                DashboardActionType.CHECK_OUT,
                DashboardActionType.SAVE_DOCUMENT_AS,
                DashboardActionType.UPDATE_DOCUMENT,
                DashboardActionType.ADD_ENTRY,
                DashboardActionType.EDIT_SESSION
            };

            actionList = new DashboardActionList(AllowedActions);

            var secondaryViews = new List<DashboardViewsOption> { DashboardViewsOption.OVERVIEW, DashboardViewsOption.LOGS };
            SecondaryView = new DashboardSecondaryView(secondaryViews);
            
            actionContainer.Add(actionList);
            // The overview/logs view fills the second pane, below or beside the header and
            // actions.
            splitView.Add2(SecondaryView);
            
            ShowAll();
        }
        
        #endregion
        
        public override void SetConnectionInfo(Connection connection)
        {
            // With a null connection the header is left unchanged.
            if (connection == null) 
                return;
            
            connectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            connectionName.Text = connection.Name;
        }
        
        public override void SetControlState()
        {
            // The main form's tree source is re-read on each call before the buttons are
            // refreshed.
            actionList.Source = UIManager.FrmMain.TreeSource;
            actionList.RefreshActionButtons();
        }
    }
}
