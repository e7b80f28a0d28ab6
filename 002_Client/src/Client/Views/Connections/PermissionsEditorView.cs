/*
 * Edits one SecurityRoleRight of a single connection through connection.Security. The constructor
 * builds the widgets, names the right, then loads the stored override and roles. Column 1 of the
 * combo holds the SecurityRoleOverride value and column 0 its text, and the role label and browse
 * button show only for Select. Save writes the chosen override and roles back, and BatchEdit lets
 * a caller push extra roles onto the page.
 */
using System;
using System.Collections.Generic;

using Gtk;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

using Client.Windows;
using Client.Interfaces;

using Client.Helpers;


namespace Client.Views.Connections
{
    public class PermissionsEditorView : Grid, ISettingPage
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
        /// The right this page edits; it names the label and keys the reads and writes on
        /// connection.Security.
        /// </summary>
        public readonly SecurityRoleRight RoleRight;

        private readonly Connection connection;


        /// <summary>
        /// True for a Root connection, whose first combo row shows the right's built-in default
        /// instead of the inherited text.
        /// </summary>
        private readonly bool isRoot;

        /// <summary>
        /// The roles or users for the Select override. The browser dialog replaces them and
        /// BatchEdit extends them.
        /// </summary>
        private string[] roles;
        private SecurityRoleOverride securityRoleOverride;

        public PermissionsEditorView(Connection connection, SecurityRoleRight roleRight) : this(connection, roleRight, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// The widgets must be autoconnected before the label text is set and LoadSettings runs,
        /// because the fields stay empty until Autoconnect fills them.
        /// </summary>
        private PermissionsEditorView(Connection connection, SecurityRoleRight roleRight, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            this.isRoot = connection.ConnectionType == ConnectionType.Root;
            this.RoleRight = roleRight;

            this.lblPermissionName.Text = LocalizationService.GetEnumText(this.RoleRight) + ":";

            this.LoadSettings(connection);
        }

        /// <summary>
        /// Only Select with no roles fails: it shows a validation message naming the right and
        /// returns false without writing. Every other case stores a new PermissionSecurityRoleInfo
        /// with the current override and roles on connection.Security.
        /// </summary>
        public bool Save()
        {
            if (this.GetCurrentOverride() != SecurityRoleOverride.Select || !ArrayUtils.IsNullOrEmpty(this.roles))
            {
                PermissionSecurityRoleInfo sr = new PermissionSecurityRoleInfo(this.RoleRight);
                sr.Roles = this.roles;
                sr.Override = this.GetCurrentOverride();
                this.connection.Security.SetPermissions(sr);
            }
            else
            {
                UIManager.ShowValidationMessage(MsgResources.SelectRoleOrUserForCustomSecurity + " [" + LocalizationManager.GetEnumText(this.RoleRight) + "]");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Null or empty input changes nothing. Otherwise the loop walks the store for the row
        /// whose column 1 is Select and makes it active. It then merges the new roles into the
        /// existing ones and refreshes the label.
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

        /// <summary>
        /// Reads the override from column 1 of the active combo row.
        /// </summary>
        private SecurityRoleOverride GetCurrentOverride()
        {
            TreeIter iter;
            this.cbSecurityRoleOverride.GetActiveIter(out iter);

            return (SecurityRoleOverride) this.cbSecurityRoleOverride.Model.GetValue(iter, 1);
        }

        private void LoadSettings(Connection connection)
        {
            this.LoadPermission(connection);
        }

        private void LoadPermission(Connection connection)
        {
            PermissionSecurityRoleInfo permission = connection.Security.GetPermissions(this.RoleRight);

            this.roles = permission.Roles;
            this.RefreshRoleLabel();

            // The values the rights are checked against, one row each; the first row (Inherit) is
            // named by SetDefaultLabel.
            EnumHelper.PopulateLocalizedFromList(this.cbSecurityRoleOverride, new[] { SecurityRoleOverride.Inherit, SecurityRoleOverride.AllUsersAllowed, SecurityRoleOverride.AllUsersProhibited, SecurityRoleOverride.Select }, value => value == permission.Override);
            this.SetDefaultLabel();
        }
        
        private void RefreshRoleLabel()
        {
            // FormatRoles receives a copy of the array, not the view's own list.
            this.lblRolesUsers.Text = SecurityRoleManager.FormatRoles(this.roles.Clone() as string[]);
        }
        
        private void SetDefaultLabel()
        {
            string defaultText;
            
            // A root connection has no parent to inherit from, so the first row shows the default
            // as the Default text plus the allowed or disallowed text in parentheses.
            if (this.isRoot)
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

            // Only column 0 changes; the row's stored value stays Inherit.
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
        /// The browser opens with the current roles selected, and only Ok replaces them. The dialog
        /// is destroyed even if Run throws, and the label is refreshed afterwards in either case.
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
