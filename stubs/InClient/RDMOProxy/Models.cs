// Part of the stand-in for Daldevel.RemoteDesktopManager.RDMOProxy (the maker's client of its
// online service, not here): the objects its calls take and give, with the members the callers use.
// They stand in Daldevel.RemoteDesktopManager.Business.Entities, where the program's files look for them.
using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    public enum RDMOLoginResult
    {
        Unavailable,
        Success,
        Ok = Success,
        OkInGracePeriod,
        AccessInGracePeriod,
        DataSourceError,
        DataSourceNotFound,
        Disabled,
        Expired,
        InvalidApiKey,
        InvalidSubscription,
        Locked,
        MissingMasterkey,
        NotApproved,
        NotFound,
        OnlyCustomerCanConnect,
        SubscriptionDisabled,
        SubscriptionExpired,
        SubscriptionLimitReached,
        Suspended,
        TenantNotEnabled,
        TenantSubscriptionExpiredAsNotOwner,
        TooManyUser,
        TooManyUsers,
        UnknownUsername,
        UserDisabled,
        UserIsDisabled,
        UserIsLockedOut,
        UserIsNotApproved,
        UserLocked,
        UserNotApproved,
        UserNotFound
    }

    public enum RDMOMessageCode
    {
        None,
        ExpiredSubscription,
        ExpiredTrial,
        SubscriptionExpiringSoon
    }

    public enum RDMOMessagePriority
    {
        Normal,
        HighPriority
    }

    public enum RDMOLoginDialogSource
    {
        Application,
        DataSource
    }

    public enum RDMOApplyLicenseResult
    {
        Invalid,
        NotLogged,
        Applied
    }

    public class RDMOMessage
    {
        public RDMOMessageCode Code { get; set; }

        public RDMOMessagePriority Priority { get; set; }

        public string Message { get; set; }
    }

    public class RDMOLoginEntity
    {
        public RDMOLoginResult? Result { get; set; }

        public string DataSourceName { get; set; }

        public RDMOMessage[] Messages { get; set; }

        public RDMOUserInfo UserInfo { get; set; }
    }

    public class AccountInfoEntity
    {
        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }

    public class RDMOEmailAttachment
    {
        public string Name { get; set; }

        public byte[] Bytes { get; set; }
    }

    public class RDMOUserLicense
    {
        public UserLicenseType LicenseType { get; set; }

        public DateTime LicenseExpiration { get; set; }

        public string LicenseName { get; set; }

        public string LicenseSerial { get; set; }
    }

    public class RDMOCustomInstaller
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }

    public class RDMOCustomInstallerTemplate
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }

    public class RDMOSaveBackupInfo
    {
        public string DataSourceName { get; set; }

        public string MachineName { get; set; }

        public string UserName { get; set; }

        public int EntryCount { get; set; }

        public int ItemCount { get; set; }

        public bool ManualBackup { get; set; }

        public bool Star { get; set; }
    }

    public class RDMOBackupHistory
    {
        public int ID { get; set; }

        public DateTime UtcDate { get; set; }

        public string UserName { get; set; }

        public string MachineName { get; set; }

        public string Note { get; set; }

        public int EntryCount { get; set; }

        public int ItemCount { get; set; }

        public bool ManualBackup { get; set; }

        public bool Star { get; set; }
    }

    public class RDMODriveDataSourceInfo
    {
        public string Name { get; set; }
    }
}
