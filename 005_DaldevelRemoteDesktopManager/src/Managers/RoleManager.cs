/*
 * Keeps the security source's role list in memory and answers lookups about roles from it: lists,
 * names by ID, and duplicate or existence checks. GetAllRoles is the one entry point for reads; it
 * holds a full-detail cache and a summary cache, both stamped with the current data source ID and
 * its connection cache ID. Every other lookup reads through it. Delete and save go straight to the
 * security data source without touching either cache, so callers use ResetCache when a fresh read
 * is needed.
 */
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RoleManager
    {
        /// <summary>
        /// Read on every access, so each call reflects whatever SecurityManager holds at that
        /// moment and may be null.
        /// </summary>
        private static SecuritySubDataSource SecurityDataSource => SecurityManager.SecurityDataSource;

        #region Methods
        public static bool DeleteRole(RoleEntity role)
        {
            if (SecurityDataSource == null)
                return false;
            return SecurityDataSource.DeleteRole(role);
        }

        /// <summary>
        /// Compares names case-insensitively over the summary list and skips the role whose ID
        /// equals existingID, so a role being renamed does not match itself. existingID must parse
        /// as a Guid, because the lambda builds one for every role it checks.
        /// </summary>
        public static bool DuplicateExists(string name, string existingID, ISecurityManager manager)
        {
            if (manager == null)
                return false;
            return manager.GetAllRoles(false).Any(d => d.UserSecurity.ID != new Guid(existingID) && d.UserSecurity.Name.ToUpper() == name.ToUpper());
        }

        /// <summary>
        /// Uses the full-detail list, so the names come back in the same order as the cached roles.
        /// </summary>
        public static string[] GetAllRoleNames()
        {
            return (from roleEntity in GetAllRoles() select roleEntity.UserSecurity.Name).ToArray();
        }

        /// <summary>
        /// Both caches share one data source ID and cache ID, so refreshing one list under a new
        /// ID clears the other so that it is reloaded on its next request.
        /// </summary>
        private static Guid cachedDataSourceID = Guid.Empty;
        
        /// <summary>
        /// getRolesCacheID and cachedDataSourceID stamp whichever list was loaded last, and a cache
        /// is reused only while both stamps still match.
        /// </summary>
        private static RoleEntity[] getRolesCache = null;
        private static string getRolesCacheID = null;
        private static RoleEntity[] getRolesSummariesCache = null;
        
        /// <summary>
        /// Returns an empty array when there is no security source, when the source is unsupported,
        /// or when a load yields null. Otherwise it returns a shallow copy of the cached array, so
        /// callers can reorder or replace entries without disturbing the cache.
        /// </summary>
        public static RoleEntity[] GetAllRoles(bool getAllRoleInformation = true)
        {
            if (SecurityDataSource == null || SecurityDataSource.IsSupported == false)
                return new RoleEntity[0];

            if (getAllRoleInformation)
            {
                // An empty connection cache ID never counts as a hit, so such sources reload on
                // every call.
                if (getRolesCache != null
                    && cachedDataSourceID == ConnectionManager.DataSource.ID
                    && !String.IsNullOrEmpty(ConnectionManager.DataSource.ConnectionCacheID)
                    && getRolesCacheID == ConnectionManager.DataSource.ConnectionCacheID)
                {
                    return (RoleEntity[])getRolesCache.Clone();
                }

                getRolesCache = SecurityDataSource.GetRoles();

                if (getRolesCache == null)
                    return new RoleEntity[0];

                // If the stamps changed, the other list belongs to an older source and is dropped.
                // Example: full roles loaded for source A, then summaries loaded for source B;
                // this check in the summary branch clears the full cache, and the stamps become
                // B's.
                if (getRolesCacheID != ConnectionManager.DataSource.ConnectionCacheID || cachedDataSourceID != ConnectionManager.DataSource.ID)
                    getRolesSummariesCache = null;
                getRolesCacheID = ConnectionManager.DataSource.ConnectionCacheID;
                cachedDataSourceID = ConnectionManager.DataSource.ID;

                return (RoleEntity[])getRolesCache.Clone();
            }
            else
            {
                if (getRolesSummariesCache != null
                    && cachedDataSourceID == ConnectionManager.DataSource.ID
                    && !String.IsNullOrEmpty(ConnectionManager.DataSource.ConnectionCacheID)
                    && getRolesCacheID == ConnectionManager.DataSource.ConnectionCacheID)
                {
                    return (RoleEntity[])getRolesSummariesCache.Clone();
                }

                getRolesSummariesCache = SecurityDataSource.GetRolesSummaries();

                if (getRolesSummariesCache == null)
                    return new RoleEntity[0];

                // Mirrors the check in the full-detail branch so the two caches never hold data
                // from different stamps.
                if (getRolesCacheID != ConnectionManager.DataSource.ConnectionCacheID || cachedDataSourceID != ConnectionManager.DataSource.ID)
                    getRolesCache = null;
                getRolesCacheID = ConnectionManager.DataSource.ConnectionCacheID;
                cachedDataSourceID = ConnectionManager.DataSource.ID;

                return (RoleEntity[])getRolesSummariesCache.Clone();
            }
        }

        public static RoleEntity GetRole(string roleID, bool getAllRoleInformation = true)
        {
            if (String.IsNullOrEmpty(roleID))
                return null;

            var roleEntities = GetAllRoles(getAllRoleInformation);
            return FindRoleByID(roleID, roleEntities);
        }

        /// <summary>
        /// Returns "" for an empty ID but null when no role matches.
        /// </summary>
        public static string GetRoleName(string roleID)
        {
            if (string.IsNullOrEmpty(roleID))
                return "";

            var roleEntities = GetAllRoles();
            var role = FindRoleByID(roleID, roleEntities);
            return role?.UserSecurity.Name;
        }

        /// <summary>
        /// IDs with no matching role are skipped, so the result can be shorter than roleIDs. One
        /// GetAllRoles call serves every ID.
        /// </summary>
        public static string[] GetRoleNames(string[] roleIDs)
        {
            if (ArrayUtils.IsNullOrEmpty(roleIDs))
                return ArrayUtils.Empty;

            var names = new List<string>();
            var roleEntities = GetAllRoles();
            foreach (var roleID in roleIDs)
            {
                var role = FindRoleByID(roleID, roleEntities);
                if (role != null)
                {
                    names.Add(role.UserSecurity.Name);
                }
            }
            return names.ToArray();
        }
        
        public static void ResetCache()
        {
            getRolesCache = null;
            getRolesCacheID = null;
            getRolesSummariesCache = null;
        }

        /// <summary>
        /// Matches on the lowercased name against the full list, not on ID.
        /// </summary>
        public static bool RoleExists(RoleEntity role)
        {
            if (role == null)
                return false;
            return GetAllRoles().Any(r => r.UserSecurity.Name.ToLower() == role.UserSecurity.Name.ToLower());
        }

        /// <summary>
        /// Returns NoSave when there is no security data source.
        /// </summary>
        public static SaveDataRowResult SaveRole(RoleEntity role, Guid[] userGroupInfos, SaveRoleElement saveElement)
        {
            if (SecurityDataSource == null)
                return SaveDataRowResult.NoSave;
            return SecurityDataSource.SaveRole(role, userGroupInfos, saveElement);
        }

        /// <summary>
        /// new Guid throws FormatException when customRoleId is not a valid Guid.
        /// </summary>
        private static RoleEntity FindRoleByID(string customRoleId, RoleEntity[] roles)
        {
            Guid id = new Guid(customRoleId);
            return roles.FirstOrDefault(r => r.UserSecurity.ID == id);
        }

        #endregion
    }
}
