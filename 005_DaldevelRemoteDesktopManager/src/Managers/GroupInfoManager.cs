using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The user groups of the current data source, read through its security source and cached
    /// until ResetCache. While offline, the groups saved with the offline security are used.
    /// </summary>
    public static class GroupInfoManager
    {
        private static readonly object cacheLock = new object();
        private static readonly Dictionary<Guid, GroupInfoEntity[]> userGroupInfos = new Dictionary<Guid, GroupInfoEntity[]>();
        private static GroupInfoEntity[] allGroupInfos;
        private static GroupInfoEntity[] offlineAllGroupInfos;
        private static GroupInfoEntity[] offlineUserGroupInfos;

        private static GroupInfoEntity[] groupInfoRole;

        /// <summary>
        /// The groups of the logged-on user: as set at login (SetGroupInfoRole), else read for the
        /// current user. Never null.
        /// </summary>
        public static GroupInfoEntity[] GroupInfoRole
        {
            get
            {
                if (groupInfoRole != null)
                {
                    return groupInfoRole;
                }

                var userInfoID = SecurityManager.UserInfoID;
                return userInfoID.HasValue ? GetGroupInfos(userInfoID.Value, true) : new GroupInfoEntity[0];
            }

            set
            {
                groupInfoRole = value;
            }
        }

        /// <summary>
        /// Sets the groups of the logged-on user from their references (group IDs or names,
        /// ignoring case), as the login computes them; references that match no group are left
        /// out. Null (an administrator) clears it, so the groups are read for the user again.
        /// </summary>
        public static void SetGroupInfoRole(string[] references)
        {
            if (references == null)
            {
                groupInfoRole = null;
                return;
            }

            var all = GetAllGroupInfos();
            groupInfoRole = references
                .Where(r => !string.IsNullOrEmpty(r))
                .Select(r => all.FirstOrDefault(g => string.Equals(g.ID.ToString(), r, StringComparison.OrdinalIgnoreCase))
                             ?? all.FirstOrDefault(g => string.Equals(g.Name, r, StringComparison.OrdinalIgnoreCase)))
                .Where(g => g != null)
                .Distinct()
                .ToArray();
        }

        public static bool DeleteGroupInfo(Guid groupInfoID)
        {
            var result = SecurityManager.SecurityDataSource != null && SecurityManager.SecurityDataSource.DeleteGroupInfo(groupInfoID);
            ResetCache();
            return result;
        }

        /// <summary>
        /// Every group of the data source; never null.
        /// </summary>
        public static GroupInfoEntity[] GetAllGroupInfos()
        {
            if (OfflineManager.IsOffline && offlineAllGroupInfos != null)
            {
                return offlineAllGroupInfos;
            }

            lock (cacheLock)
            {
                if (allGroupInfos == null)
                {
                    var securityDataSource = SecurityManager.SecurityDataSource;
                    allGroupInfos = (securityDataSource != null && securityDataSource.IsSupported ? securityDataSource.GetGroupInfos() : null) ?? new GroupInfoEntity[0];
                }

                return allGroupInfos;
            }
        }

        /// <summary>
        /// The groups a user belongs to; never null.
        /// </summary>
        public static GroupInfoEntity[] GetGroupInfos(Guid userInfoID, bool useCache)
        {
            if (OfflineManager.IsOffline && offlineUserGroupInfos != null && userInfoID == SecurityManager.UserInfoID)
            {
                return offlineUserGroupInfos;
            }

            lock (cacheLock)
            {
                if (useCache && userGroupInfos.TryGetValue(userInfoID, out var cached))
                {
                    return cached;
                }

                var securityDataSource = SecurityManager.SecurityDataSource;
                var groupInfos = (securityDataSource != null && securityDataSource.IsSupported ? securityDataSource.GetGroupInfos(userInfoID) : null) ?? new GroupInfoEntity[0];
                userGroupInfos[userInfoID] = groupInfos;
                return groupInfos;
            }
        }

        /// <summary>
        /// The IDs of the user's groups as saved with the offline security.
        /// </summary>
        public static Guid[] GetOfflineUserGroupInfos()
        {
            return (offlineUserGroupInfos ?? new GroupInfoEntity[0]).Select(g => g.ID).ToArray();
        }

        public static bool GroupInfoExists(GroupInfoEntity groupInfo)
        {
            return groupInfo != null && GetAllGroupInfos().Any(g => g.ID == groupInfo.ID);
        }

        public static void ResetCache()
        {
            lock (cacheLock)
            {
                allGroupInfos = null;
                userGroupInfos.Clear();
            }
        }

        public static SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo)
        {
            // Without a security data source nothing is saved.
            var result = SecurityManager.SecurityDataSource?.SaveGroupInfo(groupInfo) ?? SaveDataRowResult.None;
            ResetCache();
            return result;
        }

        /// <summary>
        /// Keeps the groups saved with the offline security, for use while offline.
        /// </summary>
        public static void SetSecurityInfo(SecurityInfo securityInfo)
        {
            offlineAllGroupInfos = securityInfo?.AllGroupInfos;
            offlineUserGroupInfos = securityInfo?.GroupInfos;
        }
    }
}
