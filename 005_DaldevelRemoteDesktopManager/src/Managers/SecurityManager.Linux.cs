/*
 * Holds the signed-in user's security state for the active data source and answers permission
 * questions from it. LoadSecurity, LoadOfflineSecurity and SetOfflineSecurityInfo fill shared
 * static fields: the add, edit and delete flags, the administrator flag, the user ID,
 * CustomSecurity and the current roles. The Allow, Can and Enable members combine these fields
 * with connection readiness, read-only state, the private vault, security groups and role checks.
 * Per-connection checks run in a fixed order: readiness, external repository, private entry,
 * global flag, security group and then role. A one-minute timer re-checks time-based access and
 * takes the connection down when the current time is outside the user's window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Timers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Every member is static, so all callers share one security state. The loaders below must run
    /// before the Allow and Can members return anything more than the startup values set in the
    /// static constructor.
    /// </summary>
    public static class SecurityManager
    {
        #region private members

        /// <summary>
        /// Assigned once in the static constructor and exposed through DefaultManager.
        /// </summary>
        private static readonly ISecurityManager defaultManager;

        /// <summary>
        /// Store the value of the different right, this value represent the database
        /// </summary>

        private static bool allowAdd;
        /// <summary>
        /// Like allowAdd, these hold the raw loaded right. The public properties combine them with
        /// readiness and read-only checks, so code that reads a field directly, as CanEditPlaylist
        /// does with allowEdit, skips the private-vault branch of the property.
        /// </summary>
        private static bool allowDelete;
        private static bool allowEdit;

        /// <summary>
        /// Null until a loader assigns it. The CurrentRoles getter turns null into an empty array,
        /// so callers never see null.
        /// </summary>
        private static string[] currentRoles;        

        /// <summary>
        /// Created lazily by the TimeBasedAccessTimer property. System.Timers.Timer raises Elapsed
        /// on a thread-pool thread, so the tick handler does not run on the UI thread.
        /// </summary>
        private static System.Timers.Timer timeBasedAccessTimer;

        #endregion       


        #region Properties

        /// <summary>
        /// The checks run in order. If the connection is neither ready nor offline, the result is
        /// false. If a private vault is current, only IsReadOnly counts and the loaded flag is
        /// ignored. Otherwise both the loaded flag and write access are needed. For example,
        /// allowAdd = true while the data source is read-only gives false.
        /// </summary>
        public static bool AllowAdd
        {
            get
            {
                if (!ConnectionManager.IsReadyOrOffline)
                {
                    return false;
                }

                if (PrivateConnectionManager.IsCurrent)
                {
                    return !IsReadOnly;
                }

                return allowAdd && !IsReadOnly;
            }
            private set { allowAdd = value; }
        }


        /// <summary>
        /// Clipboard copy is allowed by default when there is no engine or data source, and for
        /// non-advanced data sources. Only advanced sources read the settings flag, and missing
        /// settings give false.
        /// </summary>
        public static bool AllowClipboardPassword
        {
            get
            {
                var dataSourceEngine = EngineCurrencyManager.CurrentUIEngine;

                if (dataSourceEngine?.DataSource == null)
                {
                    return true;
                }

                if (!dataSourceEngine.DataSource.IsAdvancedDataSource)
                {
                    return true;
                }

                return dataSourceEngine.DataSourceSettings?.AllowClipboardPassword ?? false;
            }
        }

        /// <summary>
        /// Has the same shape as AllowAdd, but when a private vault is current it returns true
        /// without consulting IsReadOnly. CanDelete handles private entries on its own path with an
        /// IsReadOnly check.
        /// </summary>
        public static bool AllowDelete
        {
            get
            {
                if (!ConnectionManager.IsReadyOrOffline)
                {
                    return false;
                }

                if (PrivateConnectionManager.IsCurrent)
                {
                    return true;
                }

                return allowDelete && !IsReadOnly;
            }
            private set { allowDelete = value; }
        }


        /// <summary>
        /// Needs a data source. Administrators always pass, and other users depend on their
        /// CustomSecurity flag.
        /// </summary>
        public static bool AllowDragAndDrop
        {
            get
            {
                if (ConnectionManager.DataSource == null)
                {
                    return false;
                }

                return IsAdministrator || CustomSecurity.AllowDragAndDrop;
            }
        }

        /// <summary>
        /// Has the same order as AllowDelete: readiness first, then an unconditional true for a
        /// current private vault, then the loaded flag combined with write access.
        /// </summary>
        public static bool AllowEdit
        {
            get
            {
                if (!ConnectionManager.IsReadyOrOffline)
                {
                    return false;
                }

                if (PrivateConnectionManager.IsCurrent)
                {
                    return true;
                }

                return allowEdit && !IsReadOnly;
            }
            private set { allowEdit = value; }
        }


        /// <summary>
        /// Both the user-level CustomSecurity flag and the data source setting must be true. A null
        /// anywhere in either chain makes that side false through the "== true" comparison.
        /// </summary>
        public static bool AllowOfflineMode
        {
            get
            {
                return CustomSecurity?.AllowOfflineMode == true && EngineCurrencyManager.CurrentUIEngine?.DataSourceSettings?.AllowOfflineMode == true;
            }
        }

        /// <summary>
        /// Unlike AllowClipboardPassword, a missing data source gives false here. Non-advanced
        /// sources, and advanced sources without settings support, allow it. Otherwise the setting
        /// must be on and the password variable must not be disabled. DataSourceSettings is
        /// dereferenced without a null check on that last path.
        /// </summary>
        public static bool AllowSendKeyPassword
        {
            get
            {
                var dataSourceEngine = EngineCurrencyManager.CurrentUIEngine;

                if (dataSourceEngine?.DataSource == null)
                {
                    return false;
                }

                if (!dataSourceEngine.DataSource.IsAdvancedDataSource)
                {
                    return true;
                }

                return !dataSourceEngine.DataSource.IsDataSourceSettingsSupported || (dataSourceEngine.DataSourceSettings.AllowSendKeyPassword && !dataSourceEngine.DataSourceSettings.DisablePasswordVariable);
            }
        }

        /// <summary>
        /// Requires the data-source-wide export right and also the per-root check, so a user who
        /// holds the right can still be blocked at the root of a personal hub.
        /// </summary>
        public static bool CanExport
        {
            get
            {
                return SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ExportConnections) && RootCanExport;
            }
        }

        /// <summary>
        /// The restriction applies only to the HubPersonal data source type. There, a current
        /// private vault or a missing root connection allows export, and otherwise the role check
        /// for the Export right on the root connection decides.
        /// </summary>
        private static bool RootCanExport
        {
            get
            {
                if (EngineCurrencyManager.DataSourceEngine.DataSource.DataSourceType != DataSourceType.HubPersonal)
                {
                    return true;
                }

                if (PrivateConnectionManager.IsCurrent)
                {
                    return true;
                }

                var root = EngineCurrencyManager.DataSourceEngine?.RootConnection;
                if (root == null)
                {
                    return true;
                }

                return SecurityRoleManager.HasAccess(root, SecurityRoleRight.Export);
            }
        }

        public static bool CanImport
        {
            get
            {
                return SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ImportConnections);
            }
        }

        /// <summary>
        /// A current private vault or the CustomSecurity flag grants the right. IsReadOnly is not
        /// consulted here.
        /// </summary>
        public static bool CanMove
        {
            get
            {
                if (PrivateConnectionManager.IsCurrent)
                {
                    return true;
                }

                if (CustomSecurity.CanMove)
                {
                    return true;
                }

                return false;
            }
        }


        /// <summary>
        /// This property and the one-line forwarders below read
        /// ConnectionManager.DataSource.Security directly, so they require a loaded data source.
        /// Unlike SecurityDataSource, they have no null guard.
        /// </summary>
        public static bool CanUserSaveAzureADUser => ConnectionManager.DataSource.Security.CanUserSaveAzureADUser;

        public static bool CanViewInformations => IsAdministrator || CustomSecurity.CanViewInformations;

        /// <summary>
        /// Falls back to an empty string when the engine or its settings are missing.
        /// </summary>
        public static string ConnectionUnsafePassword =>
            EngineCurrencyManager.CurrentUIEngine?.DataSourceSettings?.ConnectionUnsafePassword ?? string.Empty;

        /// <summary>
        /// The order matters. When offline with a stored offline user name, that name is returned
        /// even if the data source is not ready. The readiness check comes after it. The
        /// online-drive data source reports its own user name instead of the security sub-source's
        /// name.
        /// </summary>
        public static string CurrentLoggedUserName
        {
            get
            {
                if (ConnectionManager.DataSource == null)
                {
                    return string.Empty;
                }

                if (OfflineManager.IsOffline && !string.IsNullOrEmpty(ConnectionManager.DataSource.OfflineEngine.OfflineUserName))
                {
                    return ConnectionManager.DataSource.OfflineEngine.OfflineUserName;
                }

                if (!DataSourceManager.IsReady)
                {
                    return string.Empty;
                }

                if (ConnectionManager.DataSource is IDaldevelOnlineDriveConnectionDataSource drive)
                {
                    return drive.UserName;
                }
                else
                {
                    return ConnectionManager.DataSource.Security.CurrentLoggedUserName;
                }
            }
        }

        /// <summary>
        /// The setter normalises null to an empty array, so CurrentRoles never returns null after
        /// any assignment.
        /// </summary>
        public static string[] CurrentRoles
        {
            get { return currentRoles ?? new string[0]; }
            private set
            {
                value = value ?? new string[0];
                currentRoles = value;
            }
        }

        /// <summary>
        /// Starts as CustomSecurity(true) from the static constructor. The loaders replace it as a
        /// whole, and LoadSecurity may then set administrator flags on the loaded instance in
        /// place.
        /// </summary>
        public static CustomSecurity CustomSecurity { get; private set; }

        public static ISecurityManager DefaultManager => defaultManager;

        public static bool DelayedAccessCheckActivated { get; set; }

        public static bool IsActiveDirectoryRoleSupported => ConnectionManager.DataSource.Security.IsActiveDirectoryRoleSupported;

        /// <summary>
        /// LoadEmptySecurity sets this to true. Until a real user record is applied, every
        /// administrator shortcut in this class therefore passes.
        /// </summary>
        public static bool IsAdministrator { get; private set; }

        public static bool IsChangePasswordAllowed { get; private set; }

        public static bool IsContainedDatabaseUserSupported => ConnectionManager.DataSource.Security.IsContainedDatabaseUserSupported;

        public static bool IsCreateDatabaseLoginSupported => ConnectionManager.DataSource.Security.IsCreateDatabaseLoginSupported;

        public static bool IsCustomRoleSupported => ConnectionManager.DataSource.Security.IsCustomRoleSupported;

        public static bool IsDataSourceExpired => ConnectionManager.DataSource.IsExpired;

        public static bool IsDisableUserSupported => ConnectionManager.DataSource.Security.IsDisableUserSupported;

        public static bool IsEntryExpiringNotificationSupported => ConnectionManager.DataSource.SupportEntryExpiringNotification;

        public static bool IsFixSqlLoginSupported => ConnectionManager.DataSource.Security.IsFixSqlLoginSupported;

        public static bool IsHasAccessSupported => ConnectionManager.DataSource.Security.IsHasAccessSupported;

        public static bool IsLoginEmailSupported => ConnectionManager.DataSource.Security.IsLoginEmailSupported;

        public static bool IsMaximumUserReached => ConnectionManager.DataSource.Security.IsMaximumUserReached;

        /// <summary>
        /// True in any of three cases: the data source is read-only, the app is offline without
        /// writable offline mode, or a private vault is current and read-only.
        /// </summary>
        public static bool IsReadOnly => DataSourceManager.IsReadOnly || !OfflineManager.IsOnlineOrWritableOffline || (PrivateConnectionManager.IsCurrent && PrivateConnectionManager.IsReadOnly);
        
        public static bool IsResetPasswordAllowed => ConnectionManager.DataSource.Security.IsAdministratorChangePasswordAllowed;

        /// <summary>
        /// Either custom roles or Active Directory roles are enough.
        /// </summary>
        public static bool IsRoleSupported
        {
            get
            {
                return IsCustomRoleSupported || IsActiveDirectoryRoleSupported;
            }
        }

        public static bool IsSecurityHistorySupported => ConnectionManager.DataSource.Security.IsSecurityHistorySupported;

        public static bool IsSQLPermissionsForUserSupported => ConnectionManager.DataSource.Security.IsSQLPermissionsForUserSupported;

        public static bool IsSQLWindowsAuthenticationSupported => ConnectionManager.DataSource.Security.IsSQLWindowsAuthenticationSupported;

        public static bool IsTlsOptionSupported => ConnectionManager.DataSource.Security.IsTlsOptionSupported;

        public static bool IsTwoFactorSupported => ConnectionManager.DataSource.Security.IsTwoFactorSupported;

        public static bool IsUnlockUsersSupported => ConnectionManager.DataSource.Security.IsUnlockUsersSupported;

        public static bool IsUserAccountSupported => ConnectionManager.DataSource.Security.IsUserAccountSupported;

        public static bool IsUserEmailInviteSupported => ConnectionManager.DataSource.Security.IsUserEmailInviteSupported;

        public static bool IsUserEmailRequired => ConnectionManager.DataSource.Security.IsUserEmailRequired;
        
        public static bool IsUserLicenceTypeModeSupported => ConnectionManager.DataSource.Security.IsUserLicenceTypeModeSupported;

        public static bool IsUserMustChangePasswordAtNextLogonSupported => ConnectionManager.DataSource.Security.IsUserMustChangePasswordAtNextLogonSupported;

        public static bool IsUserProfileJobTitleSupported => ConnectionManager.DataSource.Security.IsUserProfileJobTitleSupported;

        public static bool IsUserProfilePhoneNumbersSupported => ConnectionManager.DataSource.Security.IsUserProfilePhoneNumbersSupported;

        public static bool IsUserProfileSupported => ConnectionManager.DataSource.Security.IsUserProfileSupported;

        public static bool IsUserRenameSupported => ConnectionManager.DataSource.Security.IsUserRenameSupported;

        public static bool IsWindowsAuthenticationSupported => ConnectionManager.DataSource.Security.IsWindowsAuthenticationSupported;

        /// <summary>
        /// Any one of several conditions disables reveal: either policy flag, a missing engine or
        /// data source, the data source flag, or settings that do not allow reveal. This member
        /// uses EngineCurrencyManager.DataSourceEngine, while the clipboard and send-key members
        /// use CurrentUIEngine.
        /// </summary>
        public static bool RevealPasswordDisabled
        {
            get
            {
                if (PolicyManager.Policy.ForceHidePasswordForAdministrators)
                {
                    return true;
                }

                if (PolicyManager.Policy.DisableRevealPassword)
                {
                    return true;
                }

                var dataSourceEngine = EngineCurrencyManager.DataSourceEngine;

                if (dataSourceEngine?.DataSource == null)
                {
                    return true;
                }

                if (dataSourceEngine.DataSource.DisableRevealPassword)
                {
                    return true;
                }

                return !dataSourceEngine.DataSourceSettings.AllowRevealPassword;
            }
        }

        /// <summary>
        /// Returns null when no data source is loaded. The helpers below that use "?." or a null
        /// test rely on this.
        /// </summary>
        public static SecuritySubDataSource SecurityDataSource
        {
            get => ConnectionManager.DataSource == null ? null : ConnectionManager.DataSource.Security;
        }


        /// <summary>
        /// The Elapsed handler is attached only when the timer is first created, so repeated reads
        /// do not add handlers. UserHasAccess starts the timer and ProcessTimeBasedAccessTick stops
        /// it.
        /// </summary>
        public static Timer TimeBasedAccessTimer
        {
            get
            {
                if (timeBasedAccessTimer == null)
                {
                    timeBasedAccessTimer = new Timer();

                    // Tick Every minutes
                    timeBasedAccessTimer.Interval = 60000;
                    timeBasedAccessTimer.Elapsed += TimeBasedAccessTimer_OnTick;
                }

                return timeBasedAccessTimer;
            }
        }

        /// <summary>
        /// ProcessTimeBasedAccessTick sets this to true when the time window closes. Nothing in
        /// this class resets it.
        /// </summary>
        public static bool UserAlreadyLostAccess { get; set; }
        public static Guid? UserInfoID { get; private set; }

        /// <summary>
        /// Gives the GUID in its default hyphenated form, or an empty string when no user ID is
        /// loaded.
        /// </summary>
        public static string UserInfoIDValue
        {
            get { return UserInfoID.HasValue ? UserInfoID.ToString() : System.String.Empty; }
        }

        #endregion properties

        /// <summary>
        /// Runs before the first use of any member. It gives a permissive CustomSecurity and a
        /// default manager, so reads made before any loader runs do not hit null.
        /// </summary>
        static SecurityManager()
        {
            defaultManager = new CurrentDataSourceSecurityManager();

            CustomSecurity = new CustomSecurity(true);
        }

        #region Public functions
        /// <summary>
        /// For non-advanced data sources this returns true before RevealPasswordDisabled is
        /// checked, so data-source settings only apply to advanced sources. On the advanced path,
        /// administrators and callers passing dontCheckConnection skip the per-connection check
        /// through ActionService.CanViewPassword.
        /// </summary>
        public static bool AllowRevealPassword(Connection connection, bool dontCheckConnection = false)
        {
            if (ConnectionManager.DataSource == null)
            {
                return false;
            }

            // keep an extra check
            if (PolicyManager.Policy.ForceHidePasswordForAdministrators)
            {
                return false;
            }

            if (ConnectionManager.DataSource.DisableRevealPassword)
            {
                return false;
            }

            if (!ConnectionManager.DataSource.IsAdvancedDataSource)
            {
                return true;
            }

            return !RevealPasswordDisabled && (IsAdministrator || dontCheckConnection || ActionService.CanViewPassword(connection));
        }
        /// <summary>
        /// The connection  will be saved by the decisionmaker if not defined
        /// </summary>
        /// <param name="connection">The connection to save. aka new Connection to save in the database</param>
        public static CanSaveResult CanAdd(Connection connection)
        {
            // The checks run in order. A null connection is judged only by AllowAdd. A private
            // entry is judged only by IsReadOnly. Otherwise AllowAdd, then the security-group
            // details, then the role check must pass. A failing group result is returned as it is,
            // so its own error detail reaches the caller instead of a generic Read error.
            var saveMode = SaveMode.Add;

            if (connection == null)
            {
                return AllowAdd ? CreateCanSaveOk(saveMode) : CreateCanSave(saveMode, CanSaveResult.ValidationError.Read);
            }

            if (connection.IsPrivate)
            {
                return IsReadOnly ? CreateCanSave(saveMode, CanSaveResult.ValidationError.PrivateReadOnly) : CreateCanSaveOk(saveMode);
            }

            if (!AllowAdd)
            {
                return CreateCanSave(saveMode, CanSaveResult.ValidationError.Read);
            }

            CanSaveResult res = SecurityGroupManager.CanAddBySecurityGroupDetails(connection);

            if (!res.Result)
            {
                return res;
            }

            return SecurityRoleManager.CanAdd(connection) ? CreateCanSaveOk(saveMode) : CreateCanSave(saveMode, CanSaveResult.ValidationError.Role);
        }

        /// <summary>
        /// The virtual connection  will be saved by the decisionmaker
        /// </summary>
        public static CanSaveResult CanAddInGroup(string group)
        {
            // A writable private vault skips the group and role checks. Every denial after the
            // AllowAdd check sets IsDeniedInGroup, which separates a group-level refusal from a
            // missing global right.
            if (PrivateConnectionManager.IsCurrent && !IsReadOnly)
            {
                return CreateCanSaveOk(SaveMode.Add);
            }

            if (!AllowAdd)
            {
                return CreateCanSave(SaveMode.Add, CanSaveResult.ValidationError.Read);
            }

            var res = SecurityGroupManager.CanAddInGroup(group);

            if (!res.Result)
            {
                res.IsDeniedInGroup = true;
                return res;
            }

            if (!SecurityRoleManager.CanAddInGroup(group))
            {
                res = CreateCanSave(SaveMode.Add, CanSaveResult.ValidationError.Role);
                res.IsDeniedInGroup = true;
                return res;
            }

            return CreateCanSaveOk(SaveMode.Add);
        }

        /// <summary>
        /// The connection  will be deleted by the decisionmaker
        /// </summary>
        /// <param name="connection">The the connection to delete.</param>
        public static CanSaveResult CanDelete(Connection connection)
        {
            // Mirrors CanAdd with the Delete mode, AllowDelete and the security group and role
            // delete checks.
            var saveMode = SaveMode.Delete;

            if (connection == null)
            {
                return AllowDelete ? CreateCanSaveOk(saveMode) : CreateCanSave(saveMode, CanSaveResult.ValidationError.Read);
            }

            if (connection.IsPrivate)
            {
                return IsReadOnly ? CreateCanSave(saveMode, CanSaveResult.ValidationError.PrivateReadOnly) : CreateCanSaveOk(saveMode);
            }

            if (!AllowDelete)
            {
                return CreateCanSave(saveMode, CanSaveResult.ValidationError.Read);
            }

            CanSaveResult res = SecurityGroupManager.CanDeleteBySecurityGroupDetails(connection);

            if (!res.Result)
            {
                return res;
            }

            return SecurityRoleManager.CanDelete(connection) ? CreateCanSaveOk(saveMode) : CreateCanSave(saveMode, CanSaveResult.ValidationError.Role);
        }

        /// <summary>
        /// A null or empty array counts as deletable. Each entry goes through EnableDelete, which
        /// adds the readiness and external-repository checks, and then through a further
        /// security-group delete check. The first failing entry returns false and the rest are not
        /// examined.
        /// </summary>
        public static bool CanDelete(Connection[] connections)
        {
            if (connections == null || !connections.Any())
            {
                return true;
            }

            foreach (var connection in connections)
            {
                if (!EnableDelete(connection) || !SecurityGroupManager.CanDeleteBySecurityGroupDetails(connection).Result)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The virtual connection will be saved by the decisionmaker
        /// </summary>
        public static CanSaveResult CanDeleteInGroup(string group)
        {
            // Unlike CanAddInGroup, there is no shortcut for a current private vault here.
            // AllowDelete already returns true in that case, so the group and role checks still
            // run.
            if (!AllowDelete)
            {
                return CreateCanSave(SaveMode.Delete, CanSaveResult.ValidationError.Read);
            }

            var res = SecurityGroupManager.CanDeleteInGroup(group);

            if (!res.Result)
            {
                res.IsDeniedInGroup = true;
                return res;
            }

            if (!SecurityRoleManager.CanDeleteInGroup(group))
            {
                res = CreateCanSave(SaveMode.Delete, CanSaveResult.ValidationError.Role);
                res.IsDeniedInGroup = true;
                return res;
            }

            return CreateCanSaveOk(SaveMode.Delete);
        }

        /// <summary>
        /// Edit connection  will be saved by the decisionmaker
        /// </summary>
        /// <param name="connection">The connection to edit</param>
        public static CanSaveResult CanEdit(Connection connection)
        {

            // Follows the same order as CanAdd, using AllowEdit and the edit checks of the
            // security group and role managers.
            var saveMode = SaveMode.Edit;

            if (connection == null)
            {
                return AllowEdit ? CreateCanSaveOk(saveMode) : CreateCanSave(saveMode, CanSaveResult.ValidationError.Read);
            }

            // check if connection is private
            if (connection.IsPrivate)
            {
                return IsReadOnly ? CreateCanSave(saveMode, CanSaveResult.ValidationError.PrivateReadOnly) : CreateCanSaveOk(saveMode);
            }

            if (!AllowEdit)
            {
                return CreateCanSave(saveMode, CanSaveResult.ValidationError.Read);
            }

            CanSaveResult res = SecurityGroupManager.CanEditBySecurityGroupDetails(connection);

            if (!res.Result)
            {
                return res;
            }

            return SecurityRoleManager.CanEdit(connection) ? CreateCanSaveOk(saveMode) : CreateCanSave(saveMode, CanSaveResult.ValidationError.Role);
        }

        /// <summary>
        /// deniedConnections collects entries the user can see but cannot edit.
        /// allConnectionNotVisible is the flag as the code names it: it turns false as soon as a
        /// failing entry is also not visible. For example, with A editable, B visible but locked
        /// and C hidden, the result is ([B], false). An empty input gives (null, true).
        /// </summary>
        public static CanEditResult CanEdit(Connection[] connections)
        {
            if (connections == null || !connections.Any())
            {
                return new CanEditResult(null, true);
            }

            List<Connection> deniedConnections = new List<Connection>();
            bool allConnectionNotVisible = true;

            // Computed once before the loop and passed to each CanView call, so the root default
            // is not recomputed per entry.
            var canViewRootDefault = SecurityRoleManager.CanViewRootDefault;

            foreach (var connection in connections)
            {
                // CanView is called a second time only for failing entries, to decide whether the
                // failure goes in the list or clears the flag.
                if (!SecurityRoleManager.CanView(connection, canViewRootDefault) || !EnableEdit(connection) || !SecurityGroupManager.CanEditBySecurityGroupDetails(connection).Result)
                {
                    if (SecurityRoleManager.CanView(connection, canViewRootDefault))
                    {
                        deniedConnections.Add(connection);
                    }
                    else
                    {
                        allConnectionNotVisible = false;
                    }
                }
            }

            return new CanEditResult(deniedConnections, allConnectionNotVisible);
        }

        /// <summary>
        /// Edit connection information will be saved by the decisionmaker
        /// </summary>
        /// <param name="connection">The connection to edit</param>
        public static CanSaveResult CanEditInformation(Connection connection)
        {

            // Identical to CanEdit except for the final role check, which uses CanEditInformation.
            // A user may therefore be allowed to edit information fields while full edit is
            // refused.
            var saveMode = SaveMode.Edit;

            if (connection == null)
            {
                return AllowEdit ? CreateCanSaveOk(saveMode) : CreateCanSave(saveMode, CanSaveResult.ValidationError.Read);
            }

            // check if connection is private
            if (connection.IsPrivate)
            {
                return IsReadOnly ? CreateCanSave(saveMode, CanSaveResult.ValidationError.PrivateReadOnly) : CreateCanSaveOk(saveMode);
            }

            if (!AllowEdit)
            {
                return CreateCanSave(saveMode, CanSaveResult.ValidationError.Read);
            }

            CanSaveResult res = SecurityGroupManager.CanEditBySecurityGroupDetails(connection);

            if (!res.Result)
            {
                return res;
            }

            return SecurityRoleManager.CanEditInformation(connection) ? CreateCanSaveOk(saveMode) : CreateCanSave(saveMode, CanSaveResult.ValidationError.Role);
        }

        /// <summary>
        /// The virtual connection  will be edited by the decisionmaker
        /// </summary>
        public static CanSaveResult CanEditInGroup(string group)
        {
            // Has the same structure as CanDeleteInGroup, with the Edit mode and the edit checks.
            if (!AllowEdit)
            {
                return CreateCanSave(SaveMode.Edit, CanSaveResult.ValidationError.Read);
            }

            var res = SecurityGroupManager.CanEditInGroup(group);

            if (!res.Result)
            {
                res.IsDeniedInGroup = true;
                return res;
            }

            if (!SecurityRoleManager.CanEditInGroup(group))
            {
                res = CreateCanSave(SaveMode.Edit, CanSaveResult.ValidationError.Role);
                res.IsDeniedInGroup = true;
                return res;
            }

            return CreateCanSaveOk(SaveMode.Edit);
        }


        /// <summary>
        /// Returns a bool rather than a CanSaveResult. Readiness and external repositories are
        /// checked first, as in EnableEdit, and null and private entries are handled as in CanEdit.
        /// </summary>
        public static bool CanEditPlaylist(Connection connection)
        {
            if (!ConnectionManager.IsReadyOrOffline)
            {
                return false;
            }

            if (connection != null && connection.IsExternalRepository)
            {
                return false;
            }

            var saveMode = SaveMode.Edit;

            if (connection == null)
            {
                return AllowEdit ? CreateCanSaveOk(saveMode).Result : CreateCanSave(saveMode, CanSaveResult.ValidationError.Read).Result;
            }

            // check if connection is private
            if (connection.IsPrivate)
            {
                return IsReadOnly ? CreateCanSave(saveMode, CanSaveResult.ValidationError.PrivateReadOnly).Result : CreateCanSaveOk(saveMode).Result;
            }

            // Uses the raw allowEdit field, not the AllowEdit property, so the private-vault
            // branch of the property does not apply. Because && binds tighter than ||, this reads
            // as (allowEdit && !IsReadOnly) || IsPrivate.
            bool enable = allowEdit && !IsReadOnly || connection.IsPrivate;

            if (!ConnectionManager.IsReadyOrOffline)
            {
                enable = false;
            }

            if (!enable)
            {
                return CreateCanSave(saveMode, CanSaveResult.ValidationError.Read).Result;
            }

            CanSaveResult res = SecurityGroupManager.CanEditBySecurityGroupDetails(connection);

            if (!res.Result)
            {
                return res.Result;
            }

            return SecurityRoleManager.CanEdit(connection) ? CreateCanSaveOk(saveMode).Result : CreateCanSave(saveMode, CanSaveResult.ValidationError.Role).Result;
        }

        /// <summary>
        /// Needs a data source, and reveal must not be disabled. The result is the role check on
        /// the entry combined with passwordIsInherited, which is a recursive check on whichever
        /// entry supplies the credentials. Private entries skip inheritance and use
        /// CanViewPasswordPrivate.
        /// </summary>
        public static bool CanViewPassword(Connection connection)
        {
            if (ConnectionManager.DataSource == null)
            {
                return false;
            }

            if (RevealPasswordDisabled)
            {
                return false;
            }

            // Works on a clone so that applying the password override below changes only the copy,
            // not the entry the caller holds.
            Connection clonedConnection = connection.Clone(true, false);

            // no inheritance for private
            if (connection.IsPrivate)
            {
                return CanViewPasswordPrivate(clonedConnection);
            }

            if (ConnectionOverrideManager.HasOverride(connection, OverrideMode.Password))
            {
                ConnectionOverrideManager.ApplyOverride(clonedConnection, OverrideMode.Password, true);
            }

            // Stays true unless a credential source is found and checked. With no credential ID,
            // or a credential that cannot be found, only the role check decides.
            bool passwordIsInherited = true;
            var credentialId = ConnectionDefinitionManager.GetCredentialConnectionId(clonedConnection);

            // Credential entries themselves skip this block, so their own role check is the only
            // one applied to them.
            if (!string.IsNullOrEmpty(credentialId) && clonedConnection.ConnectionType != ConnectionType.UtilCredentials)
            {
                // A non-static ID points at another entry. The user must be able to view that
                // entry's password as well. If FindConnection returns null, passwordIsInherited
                // stays true.
                if (!Connection.IsStaticCredentialID(credentialId))
                {
                    Connection credential = EngineCurrencyManager.DataSourceEngine.FindConnection(credentialId);

                    if (credential != null)
                    {
                        passwordIsInherited = CanViewPassword(credential);
                    }
                }
                else if (clonedConnection.CredentialConnectionID == "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF")
                {
                    // For this fixed ID, the inherited group chain is scanned from its last
                    // element back to its first. Entries with the same ID and no password
                    // credentials override are skipped, and the first other entry decides through
                    // a recursive call. For example, with [root, A, B], where B carries the same
                    // ID without an override and A has its own credentials, A decides. If none
                    // qualifies, the value stays true.
                    Connection[] sequence = GroupConnectionTypeManager.GetInheritedGroups(clonedConnection, true);

                    if (sequence != null)
                    {
                        for (int i = sequence.Length - 1; i >= 0; i--)
                        {
                            Connection connectionPathItem = sequence[i];

                            if (connectionPathItem == null)
                            {
                                continue;
                            }

                            if (connectionPathItem.CredentialConnectionID == "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF" && !ConnectionOverrideManager.HasCredentialsOverride(connectionPathItem, OverrideMode.Password))
                            {
                                continue;
                            }

                            passwordIsInherited = CanViewPassword(connectionPathItem);
                            break;
                        }
                    }
                }
                else if (clonedConnection.CredentialConnectionID == "E2CC9029-CA3A-4308-BA54-16D5029BC8ED")
                {
                    // For this fixed ID the parent decides. A clone with no parent keeps
                    // passwordIsInherited true.
                    if (clonedConnection.Parent != null)
                    {
                        passwordIsInherited = CanViewPassword(clonedConnection.Parent);
                    }
                }
            }

            // The role check uses the clone, so it sees any password override applied above.
            return (SecurityRoleManager.CanViewPassword(clonedConnection) && passwordIsInherited);
        }

        /// <summary>
        /// Clears only the user ID. The loaded flags and CustomSecurity stay, and HasAccess then
        /// grants every group because there is no ID.
        /// </summary>
        public static void ClearUserInfo()
        {
            UserInfoID = null;
        }

        public static bool DeleteLicense(DataSourceLicense license)
        {
            return ConnectionManager.DataSource.DeleteLicense(license);
        }

        /// <summary>
        /// A null connection is treated as a root request. Root requests are decided by
        /// RootConnectionManager.CanAddInRoot alone, after the readiness and external-repository
        /// checks, and never reach CanAdd.
        /// </summary>
        public static bool EnableAdd(Connection connection, bool isRoot)
        {
            if (connection == null)
            {
                isRoot = true;
            }

            if (!ConnectionManager.IsReadyOrOffline)
            {
                return false;
            }

            if (connection != null && connection.IsExternalRepository)
            {
                return false;
            }

            if (isRoot)
            {
                return RootConnectionManager.CanAddInRoot;
            }

            return CanAdd(connection).Result;
        }

        /// <summary>
        /// This wrapper and the two after it add the readiness and external-repository checks in
        /// front of the matching Can method, and return only its Result flag.
        /// </summary>
        public static bool EnableDelete(Connection connection)
        {
            if (!ConnectionManager.IsReadyOrOffline)
            {
                return false;
            }

            if (connection != null && connection.IsExternalRepository)
            {
                return false;
            }

            return CanDelete(connection).Result;
        }

        public static bool EnableEdit(Connection connection)
        {
            if (!ConnectionManager.IsReadyOrOffline)
            {
                return false;
            }

            if (connection != null && connection.IsExternalRepository)
            {
                return false;
            }

            return CanEdit(connection).Result;
        }

        public static bool EnableEditInformation(Connection connection)
        {
            if (!ConnectionManager.IsReadyOrOffline)
            {
                return false;
            }

            if (connection != null && connection.IsExternalRepository)
            {
                return false;
            }

            return CanEditInformation(connection).Result;
        }

        /// <summary>
        /// Returns false when no security data source is loaded, without calling the data source.
        /// </summary>
        public static bool FixSqlLogin(UserEntity user)
        {
            return SecurityDataSource != null && SecurityDataSource.FixSqlLogin(user);
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// Inject RDM role otherwise impossible to create connection at the root.
        /// </summary>
        public static UserEntity GetCurrentLoggedInUser()
        {
            // Offline, this returns the stored offline user without contacting the data source.
            // Online, a non-administrator on a source with custom roles gets the fetched entity
            // with its groups loaded and matching roles merged in. That merge changes the entity's
            // rights, CustomSecurity string and repositories, so the result differs from the raw
            // record.
            if (ConnectionManager.DataSource == null || ConnectionManager.DataSource.Security == null)
            {
                return null;
            }

            if (OfflineManager.IsOffline)
            {
                return OfflineManager.CurrentOfflineEngine.User;
            }

            UserEntity user = ConnectionManager.DataSource.Security.GetUser();

            if (user == null)
            {
                return null;
            }

            if (!user.UserSecurity.IsAdministrator && ConnectionManager.DataSource.Security.IsCustomRoleSupported)
            {
                user.GetGroups();
                InjectRoles(user, RoleManager.GetAllRoles(true));

                return user;
            }

            return user;
        }
        
        /// <summary>
        /// Turns the entry's Delete permission into display text. The entry-level override decides
        /// first. For Custom, the Delete-specific override decides in turn, and a Custom value
        /// there lists the role names. Any value not handled returns an empty string.
        /// </summary>
        public static string GetDeletePermissions(Connection connection)
        {
            string roleText = string.Empty;

            switch (connection.Security.RoleOverride)
            {
                case SecurityRoleOverride.DenyAdministrators:
                    return LocalizationManager.GetEnumText(SecurityRoleOverride.DenyAdministrators);
                case SecurityRoleOverride.Public:
                    return LocalizationManager.GetEnumText(SecurityRoleOverride.Public);
                case SecurityRoleOverride.Inherit:
                    return SecurityRoleManager.GetInheritedAccessInfo(connection, SecurityRoleRight.Delete, false).Text;
                case SecurityRoleOverride.Custom:
                    var permissionSecurityRoleInfo = connection.Security.GetPermissions(SecurityRoleRight.Delete);

                    if (permissionSecurityRoleInfo.Override == SecurityRoleOverride.DenyAdministrators)
                    {
                        return LocalizationManager.GetEnumText(SecurityRoleOverride.DenyAdministrators);
                    }

                    if (permissionSecurityRoleInfo.Override == SecurityRoleOverride.Public)
                    {
                        return LocalizationManager.GetEnumText(SecurityRoleOverride.Public);
                    }

                    if (permissionSecurityRoleInfo.Override == SecurityRoleOverride.Inherit)
                    {
                        return SecurityRoleManager.GetInheritedAccessInfo(connection, SecurityRoleRight.Delete, false).Text;
                    }

                    if (permissionSecurityRoleInfo.Override == SecurityRoleOverride.Custom)
                    {
                        return SecurityRoleManager.FormatRoles(permissionSecurityRoleInfo.Roles);
                    }

                    break;
            }

            return roleText;
        }

        /// <summary>
        /// Same mapping as GetDeletePermissions, applied to the Edit right.
        /// </summary>
        public static string GetEditPermissions(Connection connection)
        {
            string roleText = string.Empty;

            switch (connection.Security.RoleOverride)
            {
                case SecurityRoleOverride.DenyAdministrators:
                    return LocalizationManager.GetEnumText(SecurityRoleOverride.DenyAdministrators);
                case SecurityRoleOverride.Public:
                    return LocalizationManager.GetEnumText(SecurityRoleOverride.Public);
                case SecurityRoleOverride.Inherit:
                    return SecurityRoleManager.GetInheritedAccessInfo(connection, SecurityRoleRight.Edit, false).Text;
                case SecurityRoleOverride.Custom:
                    var permissionSecurityRoleInfo = connection.Security.GetPermissions(SecurityRoleRight.Edit);

                    if (permissionSecurityRoleInfo.Override == SecurityRoleOverride.DenyAdministrators)
                    {
                        return LocalizationManager.GetEnumText(SecurityRoleOverride.DenyAdministrators);
                    }

                    if (permissionSecurityRoleInfo.Override == SecurityRoleOverride.Public)
                    {
                        return LocalizationManager.GetEnumText(SecurityRoleOverride.Public);
                    }

                    if (permissionSecurityRoleInfo.Override == SecurityRoleOverride.Inherit)
                    {
                        return SecurityRoleManager.GetInheritedAccessInfo(connection, SecurityRoleRight.Edit, false).Text;
                    }

                    if (permissionSecurityRoleInfo.Override == SecurityRoleOverride.Custom)
                    {
                        return SecurityRoleManager.FormatRoles(permissionSecurityRoleInfo.Roles);
                    }
                    break;
            }

            return roleText;
        }


        /// <summary>
        /// Child entries defer to their parent with the same groupName, so a child reports its
        /// parent's groups. Each level of the group path is examined in order. Only non-empty IDs
        /// on levels marked SecurityGroupInherited are kept, and each ID is kept once. A null
        /// connection gives an empty list.
        /// </summary>
        public static List<Guid> GetInheritedSecurityGroups(Connection connection, string groupName = null)
        {
            if (connection == null)
            {
                return new List<Guid>();
            }

            if (connection.IsChild)
            {
                return GetInheritedSecurityGroups(connection.Parent, groupName);
            }

            if (groupName == null)
            {
                groupName = connection.GroupMain;
            }

            Connection[] groupConnections = GroupConnectionTypeManager.SplitInGroupConnections(groupName, true, false);
            List<Guid> ids = new List<Guid>();

            foreach (var groupConnection in groupConnections)
            {

                if (groupConnection == null || groupConnection.SecurityGroup == Guid.Empty || !groupConnection.SecurityGroupInherited || ids.Contains(groupConnection.SecurityGroup))
                {
                    continue;
                }

                ids.Add(groupConnection.SecurityGroup);
            }

           return ids;

        }
        /// <summary>
        /// Builds the snapshot that is serialized for offline use. Nullable ToString gives an empty
        /// string when no user ID is loaded, so the log line works either way. OfflineHash and
        /// OfflineUser are not assigned here, while SetOfflineSecurityInfo copies both back onto
        /// the offline engine.
        /// </summary>
        public static SecurityInfo GetOfflineSecurityInfo()
        {
            LogManager.LogDebug(DebugStopwatchManager.IndentMessage(UserInfoID.ToString()), DebugLevel.Streaming);
            return new SecurityInfo
            {
                UserInfoID = UserInfoID,
                CanAdd = AllowAdd,
                CanDelete = AllowDelete,
                CanEdit = AllowEdit,
                IsAdministrator = IsAdministrator,
                CustomSecurity = CustomSecurity,
                GroupInfos = GroupInfoManager.GroupInfoRole,
                AllGroupInfos = GroupInfoManager.GetAllGroupInfos(),
                SecurityValues = ConnectionManager.DataSource.GetOfflineValues(),
                Repositories = RepositoryManager.UserRepositoryInfos,
                IsChangePasswordAllowed = IsChangePasswordAllowed,
                CurrentRolesForOfflineOnly = CurrentRoles,
                OfflineUserEntity = GetCurrentLoggedInUser(),
                SerializeForOffline = true,
                UserOverrideString = string.Empty
            };
        }

        /// <summary>
        /// This forwarder and the three after it pass null as the last argument and dereference
        /// SecurityDataSource directly, so a data source must be loaded.
        /// </summary>
        public static RepositoryAssignmentEntity[] GetRepositoryRoles(Guid repositoryId)
        {
            return SecurityDataSource.GetRepositoryRoles(repositoryId, null);
        }

        public static RepositoryAssignmentEntity[] GetRepositoryUsers(Guid repositoryId)
        {
            return SecurityDataSource.GetRepositoryUsers(repositoryId, null);
        }

        public static RoleAssignment[] GetRoleAssignments(Guid roleId)
        {
            return SecurityDataSource.GetRoleAssignments(roleId, null);
        }

        public static SecurityGroupAssignment[] GetSecurityGroupAssignments(Guid securityGroupId)
        {
            return SecurityDataSource.GetSecurityGroupAssignments(securityGroupId, null);
        }

        /// <summary>
        /// Names are compared ignoring case under the invariant culture. When nothing matches,
        /// FirstOrDefault on Guid yields Guid.Empty, the same value returned for an empty name or a
        /// missing list.
        /// </summary>
        public static Guid GetSecurityGroupIDByName(String name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return Guid.Empty;
            }

            var groupInfos = GroupInfoManager.GetAllGroupInfos();
            if (groupInfos == null)
            {
                return Guid.Empty;
            }
            return groupInfos.Where(g => string.Equals(g.Name, name, StringComparison.InvariantCultureIgnoreCase)).Select(t => t.ID).FirstOrDefault();
        }

        /// <summary>
        /// An empty ID gives an empty string. Any other text goes to the Guid constructor, which
        /// throws FormatException if the text is not a GUID.
        /// </summary>
        public static string GetSecurityGroupName(string securityId, GroupInfoEntity[] groupInfos)
        {
            if (string.IsNullOrEmpty(securityId))
            {
                return string.Empty;
            }
            return GetSecurityGroupName(new Guid(securityId), groupInfos);
        }

        /// <summary>
        /// An empty or null list gives an empty string, but a list with no matching ID gives null
        /// from FirstOrDefault.
        /// </summary>
        public static string GetSecurityGroupName(Guid securityId, GroupInfoEntity[] groupInfos)
        {
            if (ArrayUtils.IsNullOrEmpty(groupInfos))
            {
                return string.Empty;
            }

            return groupInfos.Where(g => g.ID == securityId).Select(t => t.Name).FirstOrDefault();

        }
        /// <summary>
        /// Returns null for a null connection and also when no names resolve, never an empty
        /// string. Names are sorted with the default string comparer and joined with the separator,
        /// so groups named Ops and Dev give "Dev, Ops".
        /// </summary>
        public static string GetSecurityGroupNames(Connection connection, string separator = ", ")
        {
            if (connection == null)
            {
                return null;
            }

            var ids = GetSecurityGroups(connection);

            List<string> names = new List<string>();


            var groupInfos = GroupInfoManager.GetAllGroupInfos();

            foreach (Guid id in ids)
            {
                var name = GetSecurityGroupName(id, groupInfos);
                if (string.IsNullOrEmpty(name))
                {
                    name = GetSecurityGroupName(id, groupInfos);
                }

                if (!string.IsNullOrEmpty(name))
                {
                    names.Add(name);
                }

            }

            string val = null;

            if (names.Any())
            {
                val = names.OrderBy(n=> n).Aggregate((current, next) => string.Format("{0}{1}{2}", current, separator, next));
            }

            return val;
        }

        /// <summary>
        /// Starts with the inherited groups, adds the entry's own group, and for child entries
        /// appends the parent's full set through recursion. Duplicates are skipped, so the first
        /// position of each ID is kept.
        /// </summary>
        public static List<Guid> GetSecurityGroups(Connection connection)
        {
            if (connection == null)
            {
                return new List<Guid>();
            }

            var ids = GetInheritedSecurityGroups(connection);

            if (connection.SecurityGroup != Guid.Empty && !ids.Contains(connection.SecurityGroup))
            {
                ids.Add(connection.SecurityGroup);
            }

            if (connection.IsChild)
            {
                var parentIds = GetSecurityGroups(connection.Parent);

                if (parentIds != null)
                {
                    foreach (var id in parentIds)
                    {
                        if (!ids.Contains(id))
                        {
                            ids.Add(id);
                        }
                    }
                }
            }

            return ids;
        }

        public static SQLPermissionEntity GetSQLPermissionsForUser(string username)
        {
            return ConnectionManager.DataSource.Security.GetSQLPermissionsForUser(username);
        }

        /// <summary>
        /// Never returns null. A stored record with type None has both configured flags cleared. A
        /// missing record becomes a new None record marked not configured.
        /// </summary>
        public static TwoFactorInfo GetTwoFactorInfo(Guid userInfoID)
        {
            var twoFactorInfo = ConnectionManager.DataSource.Security.GetTwoFactorInfo(userInfoID);

            if (twoFactorInfo != null)
            {
                if (twoFactorInfo.AuthenticationType == TwoFactorAuthenticationType.None)
                {
                    twoFactorInfo.IsConfigured = false;
                    twoFactorInfo.IsPreConfigured = false;
                }

                return twoFactorInfo;
            }

            twoFactorInfo = new TwoFactorInfo();
            twoFactorInfo.AuthenticationType = TwoFactorAuthenticationType.None;
            twoFactorInfo.IsConfigured = false;

            return twoFactorInfo;
        }

        /// <summary>
        /// Returns an empty array when security is unsupported, when the ID is Guid.Empty, or when
        /// no group infos exist. Otherwise it returns only the group IDs. useCache is passed
        /// through to GroupInfoManager.
        /// </summary>
        public static Guid[] GetUserGroupInfos(Guid userInfoID, bool useCache = true)
        {
            if (SecurityDataSource == null || !SecurityDataSource.IsSupported)
            {
                return new Guid[] { };
            }

            if (userInfoID == Guid.Empty)
            {
                return new Guid[] { };
            }

            var groupInfos = GroupInfoManager.GetGroupInfos(userInfoID, useCache);

            if (ArrayUtils.IsNullOrEmpty(groupInfos))
            {
                return new Guid[] { };
            }

            return groupInfos.Select(g => g.ID).ToArray();
        }

        public static DataTable GetUserGroupInfosForAdministration()
        {
            return SecurityDataSource?.GetAllUserGroupInfos();
        }

        /// <summary>
        /// Returns an empty array when there is no security source, users are unsupported, or the
        /// connection is not ready.
        /// </summary>
        public static string[] GetUsersLocked()
        {
            if (SecurityDataSource == null || !SecurityDataSource.IsUserSupported || !ConnectionManager.IsReady)
            {
                return new string[] { };
            }

            return SecurityDataSource.GetUsersLocked();
        }

        /// <summary>
        /// Same mapping as GetDeletePermissions, applied to the Properties right, which is what
        /// this method reports as view permission.
        /// </summary>
        public static string GetViewPermissions(Connection connection)
        {
            string roleText = string.Empty;

            switch (connection.Security.RoleOverride)
            {
                case SecurityRoleOverride.DenyAdministrators:
                    return LocalizationManager.GetEnumText(SecurityRoleOverride.DenyAdministrators);
                case SecurityRoleOverride.Public:
                    return LocalizationManager.GetEnumText(SecurityRoleOverride.Public);
                case SecurityRoleOverride.Inherit:
                    return SecurityRoleManager.GetInheritedAccessInfo(connection, SecurityRoleRight.Properties, false).Text;
                case SecurityRoleOverride.Custom:
                    var permissionSecurityRoleInfo = connection.Security.GetPermissions(SecurityRoleRight.Properties);

                    if (permissionSecurityRoleInfo.Override == SecurityRoleOverride.DenyAdministrators)
                    {
                        return LocalizationManager.GetEnumText(SecurityRoleOverride.DenyAdministrators);
                    }

                    if (permissionSecurityRoleInfo.Override == SecurityRoleOverride.Public)
                    {
                        return LocalizationManager.GetEnumText(SecurityRoleOverride.Public);
                    }

                    if (permissionSecurityRoleInfo.Override == SecurityRoleOverride.Inherit)
                    {
                        return SecurityRoleManager.GetInheritedAccessInfo(connection, SecurityRoleRight.Properties, false).Text;
                    }

                    if (permissionSecurityRoleInfo.Override == SecurityRoleOverride.Custom)
                    {
                        return SecurityRoleManager.FormatRoles(permissionSecurityRoleInfo.Roles);
                    }

                    break;
            }

            return roleText;
        }

        public static bool HasAccess(Guid securityGroup, IEnumerable<Guid> groupInfos = null)
        {
            // The group Guid.Empty, an administrator, or an unloaded user ID all grant access. For
            // example, after ClearUserInfo every group passes.
            if (securityGroup == Guid.Empty || IsAdministrator || !UserInfoID.HasValue)
            {
                return true;
            }

            // Callers checking many groups can pass the membership list once, which avoids
            // fetching the user's groups on every call.
            if (groupInfos == null)
            {
                groupInfos = GetUserGroupInfos(UserInfoID.Value);
            }

            foreach (var groupInfo in groupInfos)
            {
                if (groupInfo == securityGroup)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both failure cases show the same message to the user before returning false.
        /// </summary>
        public static bool HasSecurityManagement()
        {
            if (ConnectionManager.DataSource == null)
            {
                UIService.ShowMessage(MsgResources.SecurityManagementSqlServerOnly);
                return false;
            }

            if (!ConnectionManager.DataSource.IsAdvancedDataSource)
            {
                UIService.ShowMessage(MsgResources.SecurityManagementSqlServerOnly);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Guid.ToString gives lowercase hex. The case-insensitive compare in the string overload
        /// still matches deny entries written in uppercase.
        /// </summary>
        public static bool IsDenied(Guid groupInfoID, bool isAdministrator, IEnumerable<string> denyList)
        {
            return IsDenied(groupInfoID.ToString(), isAdministrator, denyList);
        }

        /// <summary>
        /// Administrators are never denied. Otherwise the group is denied if any entry of denyList
        /// matches it ignoring case.
        /// </summary>
        public static bool IsDenied(string securityGroup, bool isAdministrator, IEnumerable<string> denyList)
        {
            if (isAdministrator)
            {
                return false;
            }

            foreach (var deny in denyList)
            {
                if (StringUtils.AreCaseInsensitiveEquals(deny, securityGroup))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Blank credentials fail at once. The password's hash must equal the stored offline hash,
        /// and the user name must then match exactly, including case.
        /// </summary>
        public static bool IsOfflineHashValid(BaseConnectionDataSource dataSource, string userName, string password)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            if (UnsafeEncryptionManager.CreateHash(password) != dataSource.OfflineEngine.OfflineHash)
            {
                return false;
            }

            return userName == dataSource.OfflineEngine.OfflineUserName;
        }

        /// <summary>
        /// Private-vault data sources return true without touching the state. Otherwise a
        /// non-administrator baseline is set first, with rights from AllowOfflineEdit, no user ID,
        /// a restrictive CustomSecurity and a single Guid.Empty repository.
        /// OfflineManager.LoadSecurity can then overwrite it, and repositories are refreshed only
        /// when it succeeds.
        /// </summary>
        public static bool LoadOfflineSecurity(BaseConnectionDataSource dataSource)
        {
            if (dataSource.PrivateVaultMode)
            {
                return true;
            }

            bool enable = dataSource.AllowOfflineEdit;
            AllowAdd = enable;
            AllowDelete = enable;
            AllowEdit = enable;
            IsAdministrator = false;
            UserInfoID = null;
            CustomSecurity = new CustomSecurity(false);
            RepositoryManager.UserRepositoryInfos = new[] { new Repository(Guid.Empty) };

            var ret = OfflineManager.LoadSecurity(dataSource);

            if (ret)
            {
                RepositoryManager.Refresh();
            }

            return ret;
        }

        /// <summary>
        /// The steps run in order: a private vault reports its parent's login state, and
        /// authentication must succeed. Then LoadEmptySecurity resets to a fully permissive
        /// baseline before any user data is read. Non-advanced sources, and sources whose security
        /// is missing or unsupported, return true and keep that baseline.
        /// </summary>
        public static bool LoadSecurity(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return false;
            }

            if (dataSource.PrivateVaultMode)
            {
                return dataSource.PrivateVaultParentDataSource.IsLogged;
            }

            if (!DataSourceAuthenticationManager.Authenticate(dataSource))
            {
                return false;
            }

            LoadEmptySecurity();

            SecuritySubDataSource securitySubDataSource = dataSource.Security;

            if (!dataSource.IsAdvancedDataSource || securitySubDataSource == null)
            {
                LogManager.LogDebug("No security management found", DebugLevel.Minimal);
                return true;
            }

            if (!securitySubDataSource.IsSupported)
            {
                LogManager.LogDebug("SecurityDataSource.IsSupported is False, exiting " + securitySubDataSource.GetType()?.ToString(), DebugLevel.Minimal);
                return true;
            }

            LogManager.LogDebug(DebugStopwatchManager.IndentMessage("Loading user info " + securitySubDataSource.CurrentLoggedUserName), DebugLevel.Minimal);

            // A missing user record goes down the separate path that may create the user on the
            // fly.
            var user = securitySubDataSource.GetUser();

            if (user == null)
            {
                return LoadUserNotFoundSecurity(securitySubDataSource);
            }

            // The DB return the roles
            string[] roles = null;

            // Administrators keep roles null. Other users get merged role groups when custom roles
            // are supported, and otherwise their group info IDs as strings.
            if (!user.UserSecurity.IsAdministrator)
            {
                if (securitySubDataSource.IsCustomRoleSupported)
                {
                    user.GetGroups();
                    InjectRoles(user, RoleManager.GetAllRoles(true));
                    roles = user.Groups;
                }
                else
                {
                    roles = GetUserGroupInfos(user.UserSecurity.ID).Select(g => g.ToString()).ToArray();
                }
            }
           
            // Receives null for administrators.
            GroupInfoManager.SetGroupInfoRole(roles);
            LogManager.LogDebug(DebugStopwatchManager.IndentMessage("user.UserSecurity.IsAdministrator: " + user.UserSecurity.IsAdministrator), DebugLevel.Minimal);
            IsAdministrator = user.UserSecurity.IsAdministrator;
            // Being an administrator forces all three rights on, whatever the record says.
            AllowAdd = user.UserSecurity.CanAdd || IsAdministrator;
            AllowDelete = user.UserSecurity.CanDelete || IsAdministrator;
            AllowEdit = user.UserSecurity.CanEdit || IsAdministrator;
            
            IsChangePasswordAllowed = user.UserAccount.IsChangePasswordAllowed;
            UserInfoID = user.UserSecurity.ID;
            ConnectionOverrideManager.ConnectionUserOverridesSaverString = user.UserAccount.ConnectionOverrides;

            // CustomSecurity is replaced only when the record holds a non-empty string. Otherwise
            // the permissive instance from LoadEmptySecurity stays. The administrator grants below
            // also run only when the record's string is not null.
            if (user.UserSecurity.CustomSecurity != null)
            {
                var customSecurity = user.UserSecurity.CustomSecurity;

                if (!string.IsNullOrEmpty(customSecurity))
                {
                    CustomSecurity = SerializationManager.LoadObjectFromString<CustomSecurity>(customSecurity, true);
                }

                if (IsAdministrator)
                {
                    CustomSecurity.CanExport = true;
                    CustomSecurity.CanImport = true;
                    CustomSecurity.CanViewDetails = true;
                    CustomSecurity.CanViewInformations = true;
                    CustomSecurity.AllowDragAndDrop = true;
                }
            }

            // Combines the user's roles with the names resolved from CustomSecurity.CustomRoles.
            CurrentRoles = ArrayUtils.Concat(user.Roles, RoleManager.GetRoleNames(CustomSecurity.CustomRoles));
            
            RepositoryManager.UserRepositoryInfos = user.UserSecurity.GetRepositories();
            RepositoryManager.Refresh(true);
            return true;
        }

        /// <summary>
        /// A system administrator gets a dynamic administrator user and a database administrator a
        /// database-owner user. Both keep the permissive baseline from LoadEmptySecurity. Any other
        /// user first gets a restrictive baseline and then a non-administrator dynamic user. The
        /// finally block refreshes repositories only when success was set.
        /// </summary>
        private static bool LoadUserNotFoundSecurity(SecuritySubDataSource securitySubDataSource)
        {
            bool success = false;
            try
            {
                if (OptionManager.Options.IsDebugLevel(DebugLevel.Minimal))
                {
                    UIService.ShowWarningMessage(String.Format(MsgResources.UnableToFindIntegratedUserWithDefault, securitySubDataSource.CurrentLoggedUserName), false);
                }

                LogManager.LogDebug(DebugStopwatchManager.IndentMessage("UserInfo not found for " + securitySubDataSource.CurrentLoggedUserName), DebugLevel.Minimal);

                if (securitySubDataSource.IsSystemAdministrator)
                {
                    if (!CreateDynamicUser(securitySubDataSource.CurrentLoggedUserName, true, false))
                    {
                        return false;
                    }

                    LogManager.LogDebug(DebugStopwatchManager.IndentMessage("User is IsSystemAdministrator"), DebugLevel.Minimal);
                    // The assignment runs before the return, so the finally block sees success as
                    // true.
                    return success = true;
                }

                if (securitySubDataSource.IsDatabaseAdministrator)
                {
                    if (!CreateDynamicUser(securitySubDataSource.CurrentLoggedUserName, false, true))
                    {
                        return false;
                    }

                    LogManager.LogDebug(DebugStopwatchManager.IndentMessage("User is IsDatabaseAdministrator"), DebugLevel.Minimal);
                    return success = true;
                }


                //Normal user
                AllowAdd = false;
                AllowDelete = false;
                AllowEdit = false;
                IsAdministrator = false;
                CustomSecurity = new CustomSecurity(false);

                RepositoryManager.UserRepositoryInfos = new[] { new Repository(Guid.Empty) };
                RepositoryManager.Refresh();
                IsChangePasswordAllowed = false;
                return success = CreateDynamicUser(securitySubDataSource.CurrentLoggedUserName, false, false);
            }
            finally
            {
                if (success)
                {
                    RepositoryManager.Refresh(true);
                }
            }
        }

        public static bool ResetPassword(UserEntity user, string newPassword)
        {
            return ConnectionManager.DataSource.Security.ResetPassword(user, newPassword);
        }
        
        /// <summary>
        /// Drops the connection, group, role and user caches so that the next security lookups read
        /// fresh data.
        /// </summary>
        public static void ResetUserSecurityContextAndCaches()
        {
            ConnectionManager.DataSource.ResetConnectionCache();
            GroupInfoManager.ResetCache();
            RoleManager.ResetCache();
            UserManager.ResetCache();
            ConnectionManager.DataSource.RestUserCache();
        }

        public static SaveDataRowResult SaveLicense(DataSourceLicense license)
        {
            return ConnectionManager.DataSource.AddOrUpdateLicense(license);
        }

        public static bool SaveTwoFactorInfo(string userSecurityEntityID, TwoFactorInfo twoFactorInfo)
        {
            return ConnectionManager.DataSource.Security.SaveTwoFactorInfo(userSecurityEntityID, twoFactorInfo);
        }

        /// <summary>
        /// A null snapshot leaves the current state unchanged. Otherwise every field is restored,
        /// including the offline hash and user name that IsOfflineHashValid later compares against.
        /// </summary>
        public static void SetOfflineSecurityInfo(SecurityInfo securityInfo)
        {
            if (securityInfo == null)
            {
                return;
            }

            AllowAdd = securityInfo.CanAdd;
            AllowDelete = securityInfo.CanDelete;
            AllowEdit = securityInfo.CanEdit;
            IsAdministrator = securityInfo.IsAdministrator;
            CustomSecurity = securityInfo.CustomSecurity;
            CurrentRoles = securityInfo.CurrentRolesForOfflineOnly;
            RepositoryManager.UserRepositoryInfos = securityInfo.Repositories;
            ConnectionOverrideManager.ConnectionUserOverridesSaverString = securityInfo.UserOverrideString;
            UserInfoID = securityInfo.UserInfoID;
            GroupInfoManager.SetSecurityInfo(securityInfo);

            ConnectionManager.DataSource.SetOfflineValues(securityInfo.SecurityValues);
            ConnectionManager.DataSource.OfflineEngine.OfflineHash = securityInfo.OfflineHash;
            ConnectionManager.DataSource.OfflineEngine.OfflineUserName = securityInfo.OfflineUser;
            IsChangePasswordAllowed = securityInfo.IsChangePasswordAllowed;
        }

        public static void SetResetTwoFactor(string userID, bool resetTwoFactor)
        {
            ConnectionManager.DataSource.Security.SetResetTwoFactor(userID, resetTwoFactor);
        }

        /// <summary>
        /// Without a security data source, SQL Server is the only type reported.
        /// </summary>
        public static ServerUserType[] SupportedServerUserTypes()
        {
            return SecurityDataSource?.SupportedServerUserTypes() ?? new[] { ServerUserType.SqlServer };
        }

        /// <summary>
        /// Reports Failed when no security data source is loaded.
        /// </summary>
        public static SaveDataRowResult UnlockUsers(string[] users)
        {
            return SecurityDataSource?.UnlockUsers(users) ?? SaveDataRowResult.Failed;
        }

        public static void UpdateLicenseUsers(string serial, LicenseAssignmentEntity[] itemList)
        {
            SecurityDataSource.UpdateLicenseUsers(serial, itemList, null);
        }

        public static void UpdateRepositoryRoles(Guid repositoryId, IEnumerable<RepositoryAssignmentEntity> itemList)
        {
            SecurityDataSource.UpdateRepositoryRoles(repositoryId, itemList, null);
        }

        public static void UpdateRepositoryUsers(Guid repositoryId, IEnumerable<RepositoryAssignmentEntity> itemList)
        {
            SecurityDataSource.UpdateRepositoryUsers(repositoryId, itemList, null);
        }

        /// <summary>
        /// The sequence is materialised into an array before it is passed on.
        /// </summary>
        public static void UpdateRoleUsers(Guid roleId, IEnumerable<RoleAssignment> itemList)
        {
            SecurityDataSource.UpdateRoleUsers(roleId, itemList.ToArray(), null);
        }

        public static void UpdateSecurityGroupUsers(Guid securityGroupId, IEnumerable<SecurityGroupAssignment> assignments)
        {
            SecurityDataSource.UpdateSecurityGroupUsers(securityGroupId, assignments, null);
        }

        public static bool UpdateUserName(UserEntity user)
        {
            return SecurityDataSource != null && SecurityDataSource.UpdateUserName(user);
        }

        /// <summary>
        /// A null user or a user without security details passes. When time-based access applies,
        /// the currently signed-in user is checked, not the user passed in. Passing that check
        /// starts the timer, and the mode then picks the matching access flag. Modes not handled
        /// return true.
        /// </summary>
        public static bool UserHasAccess(UserEntity user, UserHasAccessMode hasAccessMode = UserHasAccessMode.Rdm)
        {
            if (user?.UserSecurity == null)
            {
                return true;
            }

            if (ConnectionManager.DataSource.SupportUserTimeBasedAccess && !VerifyUserTimeBasedAccess(GetCurrentLoggedInUser()))
            {
                return false;
            }

            //Restart timer if user has access
            TimeBasedAccessTimer.Start();

            switch (hasAccessMode)
            {
                case UserHasAccessMode.Rdm:
                    return user.UserSecurity.HasAccessRDM;
                case UserHasAccessMode.Web:
                    return user.UserSecurity.HasAccessWeb;
                case UserHasAccessMode.WebLogin:
                    return user.UserSecurity.HasAccessWebLogin;
                case UserHasAccessMode.Launcher:
                    return user.UserSecurity.HasAccessLauncher;
                default:
                    return true;
            }

        }

        public static bool ValidateUserName(string userName, bool isWindowsAuthentication, bool isNew)
        {
            return ConnectionManager.DataSource.Security.ValidateUserName(userName, isWindowsAuthentication, isNew);
        }

        /// <summary>
        /// Administrators, data sources without time-based support, and users without a custom
        /// security object always pass. Offline, the local UTC clock is used; online, the data
        /// source's current UTC time is used.
        /// </summary>
        public static bool VerifyUserTimeBasedAccess(UserEntity user)
        {
            if (user == null)
            {
                return true;
            }

            if (user.UserSecurity.IsAdministrator || !ConnectionManager.DataSource.SupportUserTimeBasedAccess)
            {
                return true;
            }

            var customSecurity = user.UserSecurity.GetCustomSecurityObject();

            if (customSecurity == null)
            {
                return true;
            }

            TimeBasedUsageSettings settings = new TimeBasedUsageSettings()
            {
                SelectedDayOfWeek = customSecurity.SelectedDayOfWeek,
                TimeBasedUsageDays = customSecurity.TimeBasedUsageDays,
                TimeBasedUsageHours = customSecurity.TimeBasedUsageHours,
                TimeBasedUsageStartTime = customSecurity.TimeBasedUsageStartTime,
                TimeBasedUsageEndTime = customSecurity.TimeBasedUsageEndTime
            };

            return UserHasAccessAtThisTime(settings, OfflineManager.IsOffline ? DateTime.UtcNow : ConnectionManager.DataSource.CurrentUtcTime);
        }
        #endregion

        #region private functions
        /// <summary>
        /// A private entry's password is viewable when it is a data-entry type, or when its
        /// credential ID is static or empty. A reference to another entry blocks it.
        /// </summary>
        private static bool CanViewPasswordPrivate(Connection connection)
        {
            return ConnectionDefinitionManager.IsDataEntryType(connection, true) || Connection.IsStaticCredentialID(connection.CredentialConnectionID) ||
                   string.IsNullOrEmpty(connection.CredentialConnectionID);
        }

        /// <summary>
        /// Thin factories, so each Can method builds its denied and allowed results the same way.
        /// </summary>
        private static CanSaveResult CreateCanSave(SaveMode saveMode, CanSaveResult.ValidationError error)
        {
            return new CanSaveResult(saveMode, error);
        }

        private static CanSaveResult CreateCanSaveOk(SaveMode saveMode)
        {
            return new CanSaveResult(saveMode);
        }

        /// <summary>
        /// When the data source does not support dynamic users, this returns true, so callers treat
        /// the step as done. The new user is an administrator if either flag is set. The audit text
        /// is tagged by which flag caused the creation. A failed save or any exception returns
        /// false, and exceptions are logged.
        /// </summary>
        private static bool CreateDynamicUser(string userName, bool isSysDBA, bool isDBOwner)
        {
            if (!ConnectionManager.DataSource.Security.IsCreateDynamicUserSupported)
            {
                return true;
            }

            try
            {
                var user = UserEntity.Create();

                user.UserSecurity.Name = userName;
                user.UserSecurity.IsAdministrator = isSysDBA || isDBOwner;
                user.UserSecurity.IsEnabled = true;
                user.UserSecurity.ServerUserType = ConnectionManager.DataSource.Security.DynamicUserServerType;

                var customSecurity = new CustomSecurity(user.UserSecurity.IsAdministrator)
                {
                    DisableSqlUserManagement = true,
                    IntegratedSecurity = ConnectionManager.DataSource.Security.CreateDynamicUserIntegratedSecurity
                };

                SecuritySubDataSource.SaveUserInfoAdvancedCustomData data = new SecuritySubDataSource.SaveUserInfoAdvancedCustomData();

                user.UserSecurity.CustomSecurity = SerializationManager.SaveObjectToString(customSecurity);

                if (ConnectionManager.DataSource.Security.SaveUser(user, false, null, data, new Guid[0], SaveUserElement.All) == SaveDataRowResult.Failed)
                {
                    return false;
                }

                var userRight = string.Empty;

                if (isSysDBA)
                {
                    userRight = "[SYSDBA]";
                }
                else if (isDBOwner)
                {
                    userRight = "[DBOWNER]";
                }

                ConnectionManager.DataSource.Log.LogAdministrationAudit(new LogAdministrationAuditInfo(ConnectionManager.DataSource.ID.ToString(), ConnectionLogMessage.Added, userName, String.Format("User created automatically {0}", userRight)));

                return true;
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e, false, true);
                return false;
            }
        }

        /// <summary>
        /// Merge all user role information to the parameterise user. !!! Modify his custom security !!!
        /// </summary>
        /// <param name="user">The user to which set the roles</param>
        /// <param name="roles">The roles to merge</param>
        private static void InjectRoles(UserEntity user, RoleEntity[] roles)
        {
            // Does nothing for administrators or when there are no roles. Otherwise it changes the
            // user entity: rights, groups, the custom security string and the repository list.
            if (roles == null || roles.Length == 0 || user.UserSecurity.IsAdministrator)
            {
                return;
            }

            var securityInfo = new RoleSecurityGroupDetails(user);


            var customSecurity = user.UserSecurity.GetCustomSecurityObject();

            // The user's Roles list is used when present, and CustomRoles only when Roles is null.
            // Values are upper-cased so that the matching below ignores case.
            string[] roleValues = (user.Roles ?? (customSecurity).CustomRoles ?? new string[] { }).Select(t => t.ToUpperInvariant()).ToArray();

            var repos = user.UserSecurity.GetRepositories().ToList();

            //Take the CustomSecurity object and add all sup groups
            foreach (var role in roles)
            {
                // The role name is upper-cased and its domain trimmed, so a role matches on either
                // its ID or its bare name.
                string name = role.UserSecurity.Name.ToUpperInvariant();
                name = DomainManager.TrimDomain(name);

                if (!ArrayUtils.Exists(roleValues, role.UserSecurity.ID.ToString().ToUpperInvariant()) && !ArrayUtils.Exists(roleValues, name))
                {
                    continue;
                }

                // A disabled role contributes nothing, even if it matches.
                if (!role.UserSecurity.IsEnabled)
                {
                    continue;
                }

                // An administrator role raises the user to full administrator for every right and
                // access channel. Other roles can only turn on add, edit or delete through OR and
                // never turn them off.
                if (role.UserSecurity.IsAdministrator)
                {
                    user.UserSecurity.IsAdministrator = true;
                    user.UserSecurity.CanDelete = true;
                    user.UserSecurity.CanEdit = true;
                    user.UserSecurity.CanAdd = true;
                    user.UserSecurity.HasAccessRDM = true;
                    user.UserSecurity.HasAccessWeb = true;
                    user.UserSecurity.HasAccessWebLogin = true;
                    user.UserSecurity.HasAccessLauncher = true;

                    customSecurity.SetAsAdministrator();
                }
                else
                {
                    user.UserSecurity.CanAdd |= role.UserSecurity.CanAdd;
                    user.UserSecurity.CanEdit |= role.UserSecurity.CanEdit;
                    user.UserSecurity.CanDelete |= role.UserSecurity.CanDelete;
                }

                var roleCustomSecurity = role.UserSecurity.GetCustomSecurityObject();
                
                // The higher OfflineMode value of user and role is kept.
                if (roleCustomSecurity.OfflineMode > customSecurity.OfflineMode)
                {
                    customSecurity.OfflineMode = roleCustomSecurity.OfflineMode;
                }

                // These grants are only ever switched on. A role lacking them leaves the user's
                // existing value in place.
                if (roleCustomSecurity.CanExport)
                {
                    customSecurity.CanExport = true;
                }

                if (roleCustomSecurity.CanImport)
                {
                    customSecurity.CanImport = true;
                }

                if (roleCustomSecurity.CanViewInformations)
                {
                    customSecurity.CanViewInformations = true;
                }

                if (roleCustomSecurity.CanViewGlobalLogs)
                {
                    customSecurity.CanViewGlobalLogs = true;
                }

                if (roleCustomSecurity.DenyAddInRoot)
                {
                    customSecurity.DenyAddInRoot = true;
                }

                // Each of the role's groups is merged into the shared details object along with
                // the role's deny flags, so the deny state builds up across all matched roles.
                var groups = role.GetGroups();

                if (groups != null)
                {
                    foreach (var group in groups)
                    {
                        securityInfo.Merge(group, roleCustomSecurity.DenyAdd, roleCustomSecurity.DenyEdit, roleCustomSecurity.DenyDelete);
                    }
                }

                // Copied after every role from the running merge, so the final values reflect all
                // matched roles together.
                customSecurity.DenyAdd = securityInfo.DenyAdd;
                customSecurity.DenyEdit = securityInfo.DenyEdit;
                customSecurity.DenyDelete = securityInfo.DenyDelete;

                repos.AddRange(role.UserSecurity.GetRepositories());
            }

            user.Groups = securityInfo.Groups;
            user.UserSecurity.CustomSecurity = customSecurity.ToXml();
            // Duplicate repository IDs are collapsed and the first occurrence is kept, so the
            // user's own entry wins over a role's.
            user.UserSecurity.SaveRepositories(repos.GroupBy(r => r.ID).Select(g => g.First()).ToArray());
        }

        /// <summary>
        /// A fully permissive baseline: all rights, administrator, no user ID, no roles and a
        /// single Guid.Empty repository. Sources without security management run with this state.
        /// </summary>
        private static void LoadEmptySecurity()
        {
            CurrentRoles = new string[] { };
            AllowAdd = true;
            AllowDelete = true;
            AllowEdit = true;
            IsAdministrator = true;
            UserInfoID = null;
            CustomSecurity = new CustomSecurity(true);
            RepositoryManager.UserRepositoryInfos = new[] { new Repository(Guid.Empty) };
            ConnectionOverrideManager.ConnectionUserOverridesSaverString = null;
        }

        private static void TimeBasedAccessTimer_OnTick(object sender, EventArgs e)
        {
            ProcessTimeBasedAccessTick();
        }

        /// <summary>
        /// Public so the check can run outside the timer as well. It does nothing unless the data
        /// source is ready, logged in and supports time-based access. When the window has closed,
        /// it stops the timer, marks the connection not ready, sets UserAlreadyLostAccess, clears
        /// the offline flag and asks for a connection refresh.
        /// </summary>
        public static void ProcessTimeBasedAccessTick()
        {
            if (!ConnectionManager.IsReady)
            {
                return;
            }

            if (!ConnectionManager.DataSource.IsLogged)
            {
                return;
            }

            if (!ConnectionManager.DataSource.SupportUserTimeBasedAccess)
            {
                return;
            }

            if (VerifyUserTimeBasedAccess(GetCurrentLoggedInUser()))
            {
                return;
            }

            TimeBasedAccessTimer.Stop();
            ConnectionManager.IsReady = false;
            UserAlreadyLostAccess = true;
            ConnectionManager.DataSource.IsOffline = false;
            ActionService.RefreshConnections(false, false, true);
        }

        /// <summary>
        /// A null settings object allows access. The UTC time is converted to the data source's
        /// selected time zone, and the day rule and the hour rule must both pass. Day modes not
        /// listed, and AlwaysUseConnection hours, leave their condition true.
        /// </summary>
        private static bool UserHasAccessAtThisTime(TimeBasedUsageSettings settings, DateTime currentUtcTime)
        {
            if (settings == null)
            {
                return true;
            }

            DateTime currentTime = TimeZoneInfo.ConvertTimeFromUtc(currentUtcTime, BusinessManager.DataSourceService.DataSourceSettings.SelectedTimeZone);

            bool usageDaysCondition = true;
            bool usageHourCondition = true;

            // Check Days
            switch (settings.TimeBasedUsageDays)
            {
                case TimeBasedConnectionUsageDays.Weekdays:
                    usageDaysCondition = (currentTime.DayOfWeek != DayOfWeek.Saturday && currentTime.DayOfWeek != DayOfWeek.Sunday);
                    break;
                case TimeBasedConnectionUsageDays.Weekend:
                    usageDaysCondition = (currentTime.DayOfWeek == DayOfWeek.Saturday || currentTime.DayOfWeek == DayOfWeek.Sunday);
                    break;
                case TimeBasedConnectionUsageDays.SelectedDays:
                    // The day test checks the single bit of SelectedDayOfWeek for the numeric
                    // DayOfWeek value (Sunday is 0, Saturday is 6). For example, Tuesday is 2, so
                    // the mask must contain bit 2.
                    usageDaysCondition = (settings.SelectedDayOfWeek & (1 << (int)currentTime.DayOfWeek)) != 0;
                    break;
            }

            // Check Time
            switch (settings.TimeBasedUsageHours)
            {
                case TimeBasedConnectionUsageHours.AlwaysUseConnection:
                    break;
                case TimeBasedConnectionUsageHours.SpecificTimeUsage:
                    // If either time string fails to parse, the exception is logged and
                    // usageHourCondition stays true, so only the day rule limits access.
                    try
                    {
                        var startTime = DateTime.Parse(settings.TimeBasedUsageStartTime);
                        var endTime = DateTime.Parse(settings.TimeBasedUsageEndTime);

                        // Both bounds are inclusive. For example, a window from 09:00 to 17:00
                        // allows 17:00 itself. The comparisons are made on full DateTime values as
                        // parsed.
                        if (startTime < endTime)
                        {
                            usageHourCondition = currentTime >= startTime && currentTime <= endTime;
                        }
                        else
                        {
                            // When start is not earlier than end, the window wraps past midnight.
                            // Access is allowed at or before the end, or at or after the start.
                            // From 22:00 to 06:00, 23:00 and 03:00 pass while 12:00 fails.
                            usageHourCondition = currentTime <= startTime && currentTime <= endTime || currentTime >= startTime && currentTime >= endTime;
                        }

                    }
                    catch (Exception exception)
                    {
                        LogManager.LogDebug(exception, false, true);
                        // In Case of bad parsing skip
                    }
                    break;
            }

            return usageDaysCondition && usageHourCondition;
        }
        #endregion

        /// <summary>
        /// Resolved on the first read and cached in currentWindowUserName. It uses the current
        /// identity's name, or Environment.UserName when the identity is null.
        /// </summary>
        public static string CurrentWindowsUserName
        {
            get
            {
                if (currentWindowUserName == null)
                {
                    var currentIdentity = GetCurrentWindowsIdentity();
                    if (currentIdentity != null)
                    {
                        currentWindowUserName = currentIdentity.Name;
                    }
                    else
                    {
                        currentWindowUserName = Environment.UserName;
                    }
                }

                return currentWindowUserName;
            }
        }

        /// <summary>
        /// Backing cache for CurrentWindowsUserName. Once set, it is never cleared.
        /// </summary>
        private static string currentWindowUserName;

        public static void ApplyDataSourceSettings(ConnectionEngine engine)
        {

        }

        private static System.Security.Principal.WindowsIdentity GetCurrentWindowsIdentity()
        {
            return System.Security.Principal.WindowsIdentity.GetCurrent();
        }
    }
}
