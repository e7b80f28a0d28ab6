using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The security operations of a data source: users, roles, user groups, repositories and licenses.
    /// </summary>
    public interface ISecurityManager
    {
        bool IsDataSourceExpired { get; }

        bool IsLicensesSupported { get; }

        bool UseLegacySecurity { get; }

        bool DeleteGroupInfo(Guid groupInfoID);

        bool DeleteLicense(DataSourceLicense license);

        GroupInfoEntity[] GetAllGroupInfos();

        RepositoryEntity[] GetAllRepositories();

        RoleEntity[] GetAllRoles(bool checkWithDomain = false);

        DataSourceLicense[] GetLicenses();

        LicenseAssignmentEntity[] GetLicenseUsers(string serial);

        IEnumerable<UserListItem> GetUsersList(bool useCache = true);

        void LogGroupAdded(GroupInfoEntity groupInfo);

        void LogGroupDeleted(GroupInfoEntity groupInfo);

        void LogGroupEdited(GroupInfoEntity groupInfo);

        void LogLicenseAdded(DataSourceLicense license);

        void LogLicenseDeleted(DataSourceLicense license);

        void LogLicenseEdited(DataSourceLicense license);

        SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo);

        SaveDataRowResult SaveLicense(DataSourceLicense license);

        ServerUserType[] SupportedServerUserTypes();

        void UpdateLicenseUsers(string serial, LicenseAssignmentEntity[] itemList);
    }
}
