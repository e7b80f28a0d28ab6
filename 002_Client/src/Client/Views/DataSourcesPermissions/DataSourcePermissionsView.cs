/*
 * One page of data source permission settings, chosen by a category string. The constructor builds
 * one editor per right for that category and adds each to both the box and a tracking list in the
 * same order. Some editors are hidden when the data source or settings do not support that right,
 * but they are still tracked. Save walks the tracked editors in display order and stops at the
 * first one that fails. FindPermissionEditor looks an editor up by its right.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Connections;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.DataSourcesPermissions
{
    public class DataSourcePermissionsView: Grid, ISettingPage
    {
        
        /// <summary>
        /// Category keys matched exactly, and case-sensitively, against the category passed to the
        /// constructor.
        /// </summary>
        private const string ENTRIES = "entries";
        private const string MISCELLANEOUS = "miscellaneous";
        private const string TOOLS = "tools";
        private const string TEMPLATES = "templates";
        private const string MANAGEMENT = "management";
        
        #region Child Control Declarations

        /// <summary>
        /// Assigned by Autoconnect from the builder layout, and the container for every editor
        /// created below.
        /// </summary>
        [Builder.Object]
        private Box permissionsBox;

        #endregion
        
        #region Constructors
        
        public DataSourcePermissionsView(BaseConnectionDataSource dataSource, ISecurityManager securityManager, string permissionsCategory)
            : this(dataSource, securityManager, permissionsCategory, BuilderHelper.CreateBuilder()) { }
		
        /// <summary>
        /// Wraps the layout's "MainWidget". Autoconnect must run before permissionsBox is used in
        /// the switch.
        /// </summary>
        private DataSourcePermissionsView(BaseConnectionDataSource dataSource, ISecurityManager securityManager, string permissionsCategory, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();
			
            // A null category leaves an empty page with no editors, so Save then returns true.
            if (permissionsCategory == null)
                return;

            // An unknown category falls to the default case and builds nothing. Each case adds
            // every editor to the box and the list together, so the list order matches the display
            // order.
            switch (permissionsCategory)
            {
                case ENTRIES:
                {
                    var edit = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.Edition);
                    permissionsBox.Add(edit);
                    dataSourcePermissionEditors.Add(edit);

                    var delete = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.Deletion);
                    permissionsBox.Add(delete);
                    dataSourcePermissionEditors.Add(delete);

                    var create = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.Creation);
                    permissionsBox.Add(create);
                    dataSourcePermissionEditors.Add(create);

                    var import = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.Import);
                    permissionsBox.Add(import);
                    dataSourcePermissionEditors.Add(import);

                    // Shown only for RDMS data sources that support a recording server. Hidden, it
                    // stays in the tracked list and is still saved.
                    var recordings = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.GatewayRecordingPlayback)
                        {Visible = dataSource is RDMSConnectionDataSource && dataSource.SupportRecordingServer};
                    permissionsBox.Add(recordings);
                    dataSourcePermissionEditors.Add(recordings);
                    break;
                }
                case MISCELLANEOUS:
                {
                    // Visible only when the data source log supports viewing. The other log-based
                    // rights below each depend on their own log capability flag.
                    var view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ViewLog) {Visible = dataSource.Log.IsSupported};
                    permissionsBox.Add(view);
                    dataSourcePermissionEditors.Add(view);

                    var clear = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ClearLog);
                    permissionsBox.Add(clear);
                    dataSourcePermissionEditors.Add(clear);

                    var emailReminders = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ManageEmailReminder);
                    permissionsBox.Add(emailReminders);
                    dataSourcePermissionEditors.Add(emailReminders);

                    // Visible only when the log supports a server-wide log.
                    var allDsLog = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.AllDataSourcesLog) {Visible = dataSource.Log.IsServerLogSupported};
                    permissionsBox.Add(allDsLog);
                    dataSourcePermissionEditors.Add(allDsLog);

                    var administration = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.SecurityLog) {Visible = dataSource.Log.IsAdministrationLogSupported};
                    permissionsBox.Add(administration);
                    dataSourcePermissionEditors.Add(administration);

                    // Needs both conditions. Connection states must be allowed in the data source
                    // settings, and the data source must support check-in override.
                    var checkInOverride = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.CheckInOverride) {Visible = ConnectionManager.DataSourceSettings.AllowConnectionStates && dataSource.State.IsSupportedCheckInOverride };
                    permissionsBox.Add(checkInOverride);
                    dataSourcePermissionEditors.Add(checkInOverride);

                    // Shown only when the log reports support for the flag-as-closed permission.
                    var flagAsClosed = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.FlagAsClosed) {Visible = dataSource.Log.IsFlagAsClosedPermissionSupported};
                    permissionsBox.Add(flagAsClosed);
                    dataSourcePermissionEditors.Add(flagAsClosed);

                    break;
                    
                }
                case TOOLS:
                {
                    // Every tools editor is always visible.
                    var runInTool = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.RunInTool);
                    permissionsBox.Add(runInTool);
                    dataSourcePermissionEditors.Add(runInTool);

                    var runInToolWithArgs = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.RunInToolWithArguments);
                    permissionsBox.Add(runInToolWithArgs);
                    dataSourcePermissionEditors.Add(runInToolWithArgs);

                    var cycleTool = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.CycleTool);
                    permissionsBox.Add(cycleTool);
                    dataSourcePermissionEditors.Add(cycleTool);

                    var manageTool= new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ManageTool);
                    permissionsBox.Add(manageTool);
                    dataSourcePermissionEditors.Add(manageTool);


                    var launchPAM = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.LaunchPAM);
                    permissionsBox.Add(launchPAM);
                    dataSourcePermissionEditors.Add(launchPAM);

                    break;

                }
                case TEMPLATES:
                {
                    // The templates category has only the edit and list rights.
                    var edit = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.EditTemplate);
                    permissionsBox.Add(edit);
                    dataSourcePermissionEditors.Add(edit);

                    var list = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ListTemplate);
                    permissionsBox.Add(list);
                    dataSourcePermissionEditors.Add(list);

                    break;
                }
                case MANAGEMENT:
                {
                    var owner = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ManageEntryPermissions);
                    permissionsBox.Add(owner);
                    dataSourcePermissionEditors.Add(owner);

                    // Shown only when the security manager uses legacy security.
                    var managePermissions = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ManagePermissionsDataSource) { Visible = securityManager.UseLegacySecurity };
                    permissionsBox.Add(managePermissions);
                    dataSourcePermissionEditors.Add(managePermissions);

                    var manageSecurityGroups = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ManageRolesDataSource);
                    permissionsBox.Add(manageSecurityGroups);
                    dataSourcePermissionEditors.Add(manageSecurityGroups);

                    var backup = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.Backup);
                    permissionsBox.Add(backup);
                    dataSourcePermissionEditors.Add(backup);

                    var holiday = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ManageHoliday);
                    permissionsBox.Add(holiday);
                    dataSourcePermissionEditors.Add(holiday);

                    var credentialReport = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.CredentialReport);
                    permissionsBox.Add(credentialReport);
                    dataSourcePermissionEditors.Add(credentialReport);
                    break;
                }
                default:
                    break;
            }
        }

        #endregion
        
        #region Child Controls
        
        /// <summary>
        /// Field initializers run before the constructor body, so this list already exists when the
        /// switch adds to it, even though it is declared afterwards.
        /// </summary>
        private readonly List<PermissionsDataSourceEditorView> dataSourcePermissionEditors = new List<PermissionsDataSourceEditorView>();
        
        #endregion

        /// <summary>
        /// Editors are saved in display order and saving stops at the first false. Editors ahead of
        /// the failing one have already had Save called. An empty list returns true.
        /// </summary>
        public bool Save()
        {
            foreach (var grid in dataSourcePermissionEditors)
            {
                if (!grid.Save())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Linear search returning the first editor with that right, or null if this page never
        /// built one. For example, on a templates page a Backup lookup returns null.
        /// </summary>
        public PermissionsDataSourceEditorView FindPermissionEditor(SecurityRoleDataSourceRight right)
        {
            foreach (var grid in dataSourcePermissionEditors)
            {
                if (grid.RoleRight == right)
                    return grid;
            }

            return null;
        }
    }
}
