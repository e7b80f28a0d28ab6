/*
 * Wraps the security data source with guard checks and per-connection caches for user lookups,
 * saves, deletes and license assignment reports. Every read goes through one of three fetch
 * methods (full user entities, lightweight list items, subscribed user IDs), which return empty
 * results when no data source is set, users are unsupported or the connection is not ready. Each
 * cache is reused only while the connection's cache ID is non-empty and unchanged, and ResetCache
 * drops all three at once. The name and ID lookup helpers all read from the cached list-item path.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Models;
using Daldevel.RemoteDesktopManager.Kernel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class UserManager
    {
        // ReSharper disable once InconsistentNaming
        private const string TABLE_NAME = "Table";
        /// <summary>
        /// Read on every access rather than stored, so a data source swapped in SecurityManager is
        /// picked up immediately and a null one makes each method fall back to its empty or failure
        /// result.
        /// </summary>
        private static SecuritySubDataSource SecurityDataSource => SecurityManager.SecurityDataSource;

        /// <summary>
        /// Builds an empty table with the user info column schema and no rows; callers fill rows
        /// themselves.
        /// </summary>
        public static DataTable CreateUserInfoDataTable()
        {
            return new DataTable(TABLE_NAME)
            {
                Columns =
                {
                    {"ID", typeof(Guid)},
                    {"CanAdd", typeof(bool)},
                    {"CanDelete", typeof(bool)},
                    {"CanEdit", typeof(bool)},
                    {"IsAdministrator", typeof(bool)},
                    {"ConnectionOverrides", typeof(string)},
                    {"CustomSecurity", typeof(string)},
                    {"FullName", typeof(string)},
                    {"Name", typeof(string)},
                    {"Email", typeof(string)},
                    {"IsEnabled", typeof(bool)}
                }
            };
        }

        /// <summary>
        /// Returns false without calling anything when no security data source is available;
        /// otherwise returns the data source's own result.
        /// </summary>
        public static bool DeleteUser(UserEntity user)
        {
            if (SecurityDataSource == null)
            {
                return false;
            }
            
            return SecurityDataSource.DeleteUser(user);
        }

        public static List<string> GetAllUserNames()
        {
            return GetUsersList().Select(u => u.Name).ToList();
        }

        /// <summary>
        /// Cached result of GetAllUsers and the connection cache ID it was fetched under; both are
        /// cleared by ResetCache.
        /// </summary>
        static UserEntity[] getUsersCache;
        static string getUsersCacheID;
        
        public static UserEntity[] GetAllUsers(bool useCache = true)
        {
            if (SecurityDataSource == null || !SecurityDataSource.IsUserSupported || !ConnectionService.IsReady)
            {
                return new UserEntity[0];
            }

            if (!useCache)
            {
                return SecurityDataSource.GetUsers();
            }

            // The cache hits only when all three conditions hold; an empty connection cache ID
            // disables reuse, so every call then fetches again.
            if (getUsersCache != null && !string.IsNullOrEmpty(ConnectionService.DataSource.ConnectionCacheID) && getUsersCacheID == ConnectionService.DataSource.ConnectionCacheID)
            {
                // A shallow copy is returned so callers can reorder or replace array slots without
                // altering the cached array.
                return (UserEntity[])getUsersCache.Clone();
            }
            
            getUsersCache = SecurityDataSource.GetUsers();
            
            // A null fetch leaves the cache null and the old cache ID untouched, so the next call
            // fetches again.
            if (getUsersCache == null)
            {
                return new UserEntity[0];
            }

            getUsersCacheID = ConnectionService.DataSource.ConnectionCacheID;
            return (UserEntity[])getUsersCache.Clone();
        }

        /// <summary>
        /// Returns an ID only when exactly one listed user has this exact, case-sensitive name; for
        /// example, no match gives null, and two users both named "admin" log a silent error and
        /// also give null.
        /// </summary>
        public static Guid? GetUserInfoIDByUserName(string username)
        {
            UserListItem found = null;

            foreach (var t in GetUsersList().Where(u => u.Name == username).ToArray())
            {
                if (found != null)
                {
                    LogManager.LogSilentError("Got multiple users when there should have been one", true);
                    return null;
                }

                found = t;
            }

            if (found == null)
            {
                return null;
            }

            return found.ID;
        }

        /// <summary>
        /// An empty or null string short-circuits to an empty name; anything else is converted with
        /// ToGuid and resolved by the Guid overload.
        /// </summary>
        public static string GetUserName(string userID)
        {
            if (string.IsNullOrEmpty(userID))
            {
                return string.Empty;
            }

            return GetUserName(userID.ToGuid());
        }

        /// <summary>
        /// Prefers the full name and falls back to the login name when the full name is null or
        /// empty; an unknown ID yields an empty string.
        /// </summary>
        public static string GetUserName(Guid userID)
        {
            var user = GetUsersList().FirstOrDefault(x => x.ID == userID);

            if (user == null)
            {
                return string.Empty;
            }

            var fullName = user.FullName;
            return string.IsNullOrEmpty(fullName) ? user.Name : fullName;
        }

        /// <summary>
        /// Unlike GetUserName, this returns the login name only and gives null rather than an empty
        /// string for an unknown ID.
        /// </summary>
        public static string GetUserNameByUserInfoID(Guid userID)
        {
            var info = GetUsersList().FirstOrDefault(u => u.ID == userID);

            if (info == null)
            {
                return null;
            }

            return info.Name;
        }
        
        /// <summary>
        /// Offline mode yields an empty list without touching the data source; otherwise pairs are
        /// sorted by name using the default string comparer.
        /// </summary>
        public static List<KeyValuePair<string, Guid>> GetUserNamesForComboBox()
        {
            if (OfflineManager.IsOffline)
            {
                return new List<KeyValuePair<string, Guid>>();
            }
            return  GetUsersList().Select(u => new KeyValuePair<string, Guid>(u.Name, u.ID)).OrderBy(kv => kv.Key).ToList();
        }

        /// <summary>
        /// Cached list items and their connection cache ID; the same enumerable instance is handed
        /// to every caller while the ID stays unchanged.
        /// </summary>
        static IEnumerable<UserListItem> getUsersListCache;
        static string getUsersListCacheID;

        public static IEnumerable<UserListItem> GetUsersList(bool useCache = true)
        {
            if (SecurityDataSource == null || !SecurityDataSource.IsUserSupported || !ConnectionService.IsReady)
            {
                return new UserListItem[0];
            }

            if (!useCache)
            {
                return SecurityDataSource.GetUsersList();
            }

            if (getUsersListCache != null && !string.IsNullOrEmpty(ConnectionService.DataSource.ConnectionCacheID) && getUsersListCacheID == ConnectionService.DataSource.ConnectionCacheID)
            {
                return getUsersListCache;
            }
            
            getUsersListCache = SecurityDataSource.GetUsersList();
            
            if (getUsersListCache == null)
            {
                return new UserListItem[0];
            }

            getUsersListCacheID = ConnectionService.DataSource.ConnectionCacheID;
            return getUsersListCache;
        }
        
        /// <summary>
        /// Cached subscribed user IDs, cloned on return just like the full user cache.
        /// </summary>
        static Guid[] getUsersWithSubscriptionCache;
        static string getUsersWithSubscriptionCacheID;

        public static Guid[] GetUsersWithSubscription(bool useCache = true)
        {
            if (SecurityDataSource == null || !SecurityDataSource.IsUserSupported || !ConnectionService.IsReady)
            {
                return new Guid[0];
            }

            if (!useCache)
            {
                return SecurityDataSource.GetUsersWithSubscription();
            }

            if (getUsersWithSubscriptionCache != null && !string.IsNullOrEmpty(ConnectionService.DataSource.ConnectionCacheID) && getUsersWithSubscriptionCacheID == ConnectionService.DataSource.ConnectionCacheID)
            {
                return (Guid[])getUsersWithSubscriptionCache.Clone();
            }
            
            getUsersWithSubscriptionCache = SecurityDataSource.GetUsersWithSubscription();
            
            if (getUsersWithSubscriptionCache == null)
            {
                return new Guid[0];
            }

            getUsersWithSubscriptionCacheID = ConnectionService.DataSource.ConnectionCacheID;
            return (Guid[])getUsersWithSubscriptionCache.Clone();
        }

        /// <summary>
        /// Clearing both the data and the ID of each cache forces the next cached call of every
        /// fetch method to go back to the data source.
        /// </summary>
        public static void ResetCache()
        {
            getUsersCache = null;
            getUsersCacheID = null;
            getUsersListCache = null;
            getUsersListCacheID = null;
            getUsersWithSubscriptionCache = null;
            getUsersWithSubscriptionCacheID = null;
        }

        /// <summary>
        /// Returns Error when no data source is available; otherwise the data source decides the
        /// result.
        /// </summary>
        public static SaveDataRowResult SaveUser(UserEntity user, bool editMode, string password, SecuritySubDataSource.SaveUserInfoCustomData customData, Guid[] userGroupInfos, SaveUserElement saveElement)
        {
            if (SecurityDataSource == null)
            {
                return SaveDataRowResult.Error;
            }
            
            return SecurityDataSource.SaveUser(user, editMode, password, customData, userGroupInfos, saveElement);
        }

        /// <summary>
        /// Null manager or empty name means no duplicate. The list is fetched from the given
        /// manager with caching off, so a fresh list is checked.
        /// </summary>
        public static bool UserInfoDuplicateExists(string name, string existingID, ISecurityManager manager)
        {
            if (manager == null)
            {
                return false;
            }

            if (String.IsNullOrEmpty(name))
            {
                return false;
            }

            // With no existing ID there is nothing to exclude, so any user whose name matches
            // ignoring case counts as a duplicate.
            if (String.IsNullOrEmpty(existingID))
            {
                return manager.GetUsersList(false)?.Any(d => d.Name.ToUpper() == name.ToUpper()) ?? false;
            }
            
            var userDatas = manager.GetUsersList(false);

            if (userDatas == null)
            {
                return false;
            }

            // Names are compared after upper-casing both sides, and the user whose ID matches
            // existingID is skipped: with existingID of user X, name "Bob" finds a duplicate if
            // another user is named "BOB", but not if only X is.
            return userDatas.Any(d => d.ID != new Guid(existingID) && d.Name.ToUpper() == name.ToUpper());
        }

        /// <summary>
        /// Produces one assignment row per user from the cached user list, showing whether the user
        /// holds this serial and whether any of their other valid serials covers the same product.
        /// </summary>
        public static LicenseAssignmentEntity[] GetLicenseUsers(string serial)
        {
            return (GetAllUsers() ?? new UserEntity[0]).Select(u =>
            {
                var serials = u.UserSecurity.GetSerials();

                var activeLicenses = serials.Select(t =>
                {
                    try
                    {
                        // The serial being reported on is excluded case-insensitively, so only the
                        // user's other serials count toward HasActiveLicenseForSameProduct.
                        if (String.Compare(serial, t.Serial, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return null;
                        }

                        // The first parser is tried and the second is used when it returns null;
                        // any exception becomes null and is dropped by the filter below.
                        return LicoriceLicense.Create(t.Serial) ?? License.Create(t.Serial);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                })
                .Where(l => l != null && !l.IsExpired).ToList();

                var license = new DataSourceLicense(serial);
                var getusers = new LicenseAssignmentEntity
                {
                    Serial = serial,
                    UserId = u.UserSecurity.ID,
                    Name = u.UserSecurity.Name,
                    Description = u.UserAccount.FullName,
                    IsAdministrator = u.UserSecurity.IsAdministrator,
                    IsMember = serials.Any(x => x.Serial == serial),
                    HasActiveLicenseForSameProduct = activeLicenses.Any(l => l.ProductName == license.ProductName)
                };

                return getusers;
            }).ToArray();
        }
    }
}
