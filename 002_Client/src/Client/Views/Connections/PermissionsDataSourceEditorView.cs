/*
 * Edits one data-source security right, stored either on the root of a connection or in a data
 * source's permissions provider. Each public constructor first runs the private one, which builds
 * the widgets and names the right. It then picks the target and loads the stored override and
 * roles into the combo and label. Column 1 of the combo holds a SecurityRoleOverride and column 0
 * its text, and choosing Select shows the role label and browse button. Save writes the override
 * and role list back to whichever target was chosen.
 */
using System;
using System.Collections.Generic;

using Gtk;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

using Client.Windows;
using Client.Interfaces;

using Client.Helpers;


namespace Client.Views.Connections
{
    public class PermissionsDataSourceEditorView : Grid, ISettingPage
    {
        [Builder.Object]
        private readonly Label lblPermissionName;
        [Builder.Object]
        private readonly Label lblRolesUsers;

        [Builder.Object]
        private readonly ComboBox cbSecurityRoleOverride;
        [Builder.Object]
        private readonly Button butBrowseUser;

        [Builder.Object]
        private readonly ListStore securityRoleStore;

        /// <summary>
        /// The right this page edits. It is set once, names the label and keys every read and write
        /// of permissions.
        /// </summary>
        public readonly SecurityRoleDataSourceRight RoleRight;

        private readonly Connection connection;
        /// <summary>
        /// Set only in data-source mode. In connection mode it stays null, and the
        /// isConnectionSettings checks keep it from being used.
        /// </summary>
        private BaseConnectionDataSource dataSource;

        /// <summary>
        /// True when permissions go through connection.Root, false when they go through the data
        /// source's permissions provider.
        /// </summary>
        private readonly bool isConnectionSettings;
        private readonly bool isRoot;

        /// <summary>
        /// The roles or users chosen for the Select override. The browser dialog replaces them and
        /// BatchEdit extends them.
        /// </summary>
        private string[] roles;
        private SecurityRoleOverride securityRoleOverride;

        /// <summary>
        /// The chained private constructor runs first, so RoleRight and the widgets are ready
        /// before this body sets the target and calls LoadPermission.
        /// </summary>
        public PermissionsDataSourceEditorView(Connection connection, SecurityRoleDataSourceRight roleRight) : this(roleRight, BuilderHelper.CreateBuilder())
        {
            this.connection = connection;
            this.isConnectionSettings = true;
            // Only a Root connection shows the built-in default in the first combo row instead of
            // the inherited text.
            this.isRoot = connection.ConnectionType == ConnectionType.Root;

            this.LoadPermission();
        }

        /// <summary>
        /// isRoot keeps its default of false here, but SetDefaultLabel still treats data-source
        /// mode like the root.
        /// </summary>
        public PermissionsDataSourceEditorView(BaseConnectionDataSource dataSource, SecurityRoleDataSourceRight roleRight) : this(roleRight, BuilderHelper.CreateBuilder())
        {
            this.dataSource = dataSource;
            this.isConnectionSettings = false;

            this.LoadPermission();
        }

        private PermissionsDataSourceEditorView(SecurityRoleDataSourceRight roleRight, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.RoleRight = roleRight;

            this.lblPermissionName.Text = LocalizationService.GetEnumText(this.RoleRight) + ":";
        }

        /// <summary>
        /// Only Select with no roles is rejected: it shows a validation message naming the right
        /// and returns false without writing. Any other override, or Select with at least one role,
        /// is saved together with the current role list.
        /// </summary>
        public bool Save()
        {
            if (this.GetCurrentOverride() != SecurityRoleOverride.Select || !ArrayUtils.IsNullOrEmpty(this.roles))
            {
                PermissionDataSourceSecurityRoleInfo sr = new PermissionDataSourceSecurityRoleInfo(this.RoleRight);
                sr.Roles = this.roles;
                sr.Override = this.GetCurrentOverride();
                
                if (this.isConnectionSettings)
                {
                    this.connection.Root.SetPermissions(sr);
                }
                else
                {
                    // In data-source mode the provider is updated first and then handed to
                    // SavePermissions, so the data source stores the change.
                    IPermissionsProvider dataSourcePermissionsProvider = this.GetCurrentPermissionsProvider();
                    dataSourcePermissionsProvider.SetPermissions(sr);
                    dataSource.SavePermissions(dataSourcePermissionsProvider);
                }
            }
            else
            {
                UIManager.ShowValidationMessage(MsgResources.SelectRoleOrUserForCustomSecurity + " [" + LocalizationManager.GetEnumText(this.RoleRight) + "]");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Switches the combo to its Select row and merges the given roles into the current ones.
        /// Null or empty input leaves the page untouched. If the store has no Select row, the combo
        /// keeps its choice but the roles are still merged.
        /// </summary>
        public void BatchEdit(string[] batchRoles)
        {
            if (ArrayUtils.IsNullOrEmpty(batchRoles))
            {
                return;
            }
            
            TreeIter iter;
            if (this.securityRoleStore.GetIterFirst(out iter))
            {
                do
                {
                    if ((SecurityRoleOverride) this.securityRoleStore.GetValue(iter, 1) == SecurityRoleOverride.Select)
                    {
                        this.cbSecurityRoleOverride.SetActiveIter(iter);
                        break;
                    }
                } while (this.securityRoleStore.IterNext(ref iter));
            }
            
            this.roles = ArrayUtils.Merge(this.roles, batchRoles);
            this.RefreshRoleLabel();
        }

        private IPermissionsProvider GetCurrentPermissionsProvider()
        {
            return this.dataSource.GetPermissionsProvider();
        }
        
        /// <summary>
        /// Reads the enum value from column 1 of the active combo row.
        /// </summary>
        private SecurityRoleOverride GetCurrentOverride()
        {
            TreeIter iter;
            this.cbSecurityRoleOverride.GetActiveIter(out iter);

            return (SecurityRoleOverride) this.cbSecurityRoleOverride.Model.GetValue(iter, 1);
        }
        
        private void LoadPermission()
        {
            // Connection mode reads from the root connection, and data-source mode reads from the
            // data source's provider.
            PermissionDataSourceSecurityRoleInfo permission = this.isConnectionSettings ? this.connection.Root.GetPermissions(this.RoleRight) : this.GetCurrentPermissionsProvider().GetPermissions(this.RoleRight);

            this.roles = permission.Roles;
            this.RefreshRoleLabel();

            // The values the rights are checked against, one row each; the first row (Inherit) is
            // named by SetDefaultLabel.
            EnumHelper.PopulateLocalizedFromList(this.cbSecurityRoleOverride, new[] { SecurityRoleOverride.Inherit, SecurityRoleOverride.AllUsersAllowed, SecurityRoleOverride.AllUsersProhibited, SecurityRoleOverride.Select }, value => value == permission.Override);
            this.SetDefaultLabel();
        }
        
        /// <summary>
        /// FormatRoles receives a copy of the array, so the view's own list is not the one passed
        /// in.
        /// </summary>
        private void RefreshRoleLabel()
        {
            this.lblRolesUsers.Text = SecurityRoleManager.FormatRoles(this.roles.Clone() as string[]);
        }
        
        private void SetDefaultLabel()
        {
            string defaultText;
            
            // At the root, or for a data source, there is nothing to inherit from. The first row
            // then shows the right's built-in default as the Default text followed by the allowed
            // or disallowed text in parentheses. Otherwise it reads as inherited.
            if (this.isRoot || !this.isConnectionSettings)
            {
                defaultText = SecurityRoleManager.GetDefaultValue(this.RoleRight) ? BusinessResources.SecurityRoleOverride_Allowed : BusinessResources.SecurityRoleOverride_Disallowed;
                defaultText = BusinessResources.SecurityRoleOverride_Default + " (" + defaultText + ")";
            }
            else
            {
                defaultText = BusinessResources.SecurityRoleOverride_Inherited;
            }

            TreeIter iter;
            this.cbSecurityRoleOverride.Model.GetIterFirst(out iter);

            // Overwrites only the text column of the first row; the enum value in column 1 stays
            // Inherit.
            this.cbSecurityRoleOverride.Model.SetValue(iter, 0, defaultText);
        }

        /// <summary>
        /// The role label and browse button are visible only while the Select row is active.
        /// </summary>
        private void OnSecurityRoleChanged(object sender, EventArgs args)
        {
            this.lblRolesUsers.Visible = this.GetCurrentOverride() == SecurityRoleOverride.Select;
            this.butBrowseUser.Visible = this.GetCurrentOverride() == SecurityRoleOverride.Select;
        }

        /// <summary>
        /// The browser opens with the current roles selected, and only an Ok response replaces
        /// them. The dialog is destroyed even if Run throws, and the label is refreshed afterwards
        /// in either case.
        /// </summary>
        private void OnBrowseUser(object sender, EventArgs args)
        {
            SecurityRoleBrowserWindow browser = new SecurityRoleBrowserWindow(SecurityManager.DefaultManager);
            browser.LoadUserRolesToSelection(this.roles);
            try
            {
                if (browser.Run() == (int) ResponseType.Ok)
                {
                    this.roles = browser.Roles;
                }
            }
            finally
            {
                browser.Destroy();
            }

            this.RefreshRoleLabel();
        }
    }
}
