/*
 * Decides whether the user may add items under, or edit, the data source's root connection, using
 * the current engine's root and the role-based security rules. It can also build a root connection
 * whose data-source permissions are all set to Never.
 */
using Daldevel.RemoteDesktopManager.Business;
using System;
using System.Collections;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RootConnectionManager
    {
        #region Properties

        public static bool CanAddInRoot
        {
            get
            {
                // The checks run in a fixed order. A data source that is not ready or offline
                // refuses. The private source allows adding before any security check. The legacy
                // deny flag refuses only when legacy security is on. Otherwise the user needs add
                // rights, a root connection, and both root-level permissions.
                if (!ConnectionManager.IsReadyOrOffline)
                    return false;

                if (PrivateConnectionManager.IsCurrent)
                    return true;

                if (SecurityManager.CustomSecurity.DenyAddInRoot && ConnectionManager.DataSourceSettings.UseLegacySecurity)
                    return false;

                return SecurityManager.AllowAdd && HasRootConnection && SecurityRoleManager.HasAccess(RootConnection, SecurityRoleRight.Add) &&
                       SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.DataSourceRootAddConnection);
            }
        }

        public static bool CanEditRoot => DataSourceManager.IsReadyOrOffline && SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.DataSourceRootConnectionEdit) &&
                                          HasRootConnection && SecurityManager.EnableEdit(RootConnection);

        public static readonly string DEFAULT_ROOT_NAME = "[Root]";

        public static bool HasCredentialRoot => EngineCurrencyManager.DataSourceEngine.HasCredentialRoot;

        public static bool HasRootConnection => EngineCurrencyManager.DataSourceEngine.HasRootConnection;

        public static bool IsShortcutAllowed => true;
        
        public static Connection RootConnection => EngineCurrencyManager.DataSourceEngine.RootConnection;
        #endregion

        #region Functions

        /// <summary>
        /// Builds one permission per SecurityRoleDataSourceRight value with Override set to Never.
        /// Distinct keeps a single entry when two enum names share a value, because Enum.GetValues
        /// lists each name.
        /// </summary>
        public static Connection CreateNoneRootConnection()
        {
            var root = Connection.CreateRoot();
            
            root.Root.Permissions = Enum.GetValues(typeof(SecurityRoleDataSourceRight))
                .Cast<SecurityRoleDataSourceRight>()
                .Distinct()
                .Select(roleRight => new DataSourcePermission
                {
                    Right = roleRight,
                    Override = SecurityRoleOverride.Never
                })
                .ToArray();

            return root;
        }

        #endregion
    }
}
