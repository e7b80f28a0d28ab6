// Part of the stand-in for the maker's DVLS server client (Daldevel.Server.*): the reply shapes and
// transfer objects that RDMSWebApiClient and the DVLS data source read. Plain classes with only the
// members the callers use; since the server is not here, none is ever filled from it.
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.Server.Managers.Pam.Enums;

namespace Daldevel.Server.ApiWrapper.Models
{
    public class InfoDataEntity<T> : BaseResultEntity
    {
        public T Data { get; set; }
    }

    public class InfoMultipleDataEntity<T> : BaseResultEntity
    {
        public T[] Data { get; set; }
    }

    public class DeleteInfoEntity : BaseResultEntity
    {
    }

    public class LoginEntity
    {
        public int DatabaseVersion { get; set; }

        public string DebugInfo { get; set; }

        public string Message { get; set; }

        public Guid NeedToChangePasswordID { get; set; }

        public List<string> ProfilerLogs { get; set; }

        public ServerLoginResult Result { get; set; }

        public WebServerInfo ServerInfo { get; set; }

        public string ServerVersion { get; set; }

        public string SessionKey { get; set; }

        public TwoFactorEntity TwoFactorEntity { get; set; }

        public UserEntity UserEntity { get; set; }

        public UserLicenceTypeMode UserLicenceType { get; set; }
    }

    public class AuthAnvilSettingsEntity
    {
    }

    public class RecordingFileModel
    {
        public string Extension { get; set; }

        public byte[] FileBytes { get; set; }
    }

    public class RemoteCommandInput
    {
        public string CommandName { get; set; }

        public string HostUsername { get; set; }

        public string Parameter { get; set; }
    }

    public class RemoteCommandResult
    {
        public string Result { get; set; }
    }

    public class RemoteCommandBatchInput
    {
        public RemoteCommandInput[] Commands { get; set; }
    }

    public class RemoteCommandBatchResult
    {
        public RemoteCommandResult[] Results { get; set; }
    }

    public class RoleBaseReference
    {
        public string Description { get; set; }

        public Guid Id { get; set; }

        public bool IsAdministrator { get; set; }

        public string Name { get; set; }
    }

    public class ServerDiagnostic
    {
        public bool AllowConnectionStates { get; set; }

        public string AutoCreateGroupFilter { get; set; }

        public bool AutoCreateReadOnlyUser { get; set; }

        public string ConnectionHistoryVersion { get; set; }

        public string ConnectionProtocol { get; set; }

        public string ConnectionServerVersion { get; set; }

        public Guid CurrentRepositoryId { get; set; }

        public string CurrentRepositoryName { get; set; }

        public string DBVersion { get; set; }

        public long EntriesSize { get; set; }

        public List<RepositoryDiagnostic> Repositories { get; set; }

        public int RepositoryCount { get; set; }

        public string ServerDescription { get; set; }

        public string ServerName { get; set; }

        public string ServerVersion { get; set; }

        public long SettingsSize { get; set; }

        public long UserSpecificSettingsSize { get; set; }
    }

    public class RepositoryDiagnostic
    {
        public int ContactCount { get; set; }

        public int CredentialCount { get; set; }

        public int CustomImageCount { get; set; }

        public int DataEntryCount { get; set; }

        public int DocumentCount { get; set; }

        public int EntryCount { get; set; }

        public int GroupCount { get; set; }

        public int ItemCount { get; set; }

        public Guid RepositoryId { get; set; }

        public string RepositoryName { get; set; }

        public int RTFNoteCount { get; set; }

        public int SessionCount { get; set; }

        public int SessionToolCount { get; set; }

        public int SubConnectionCount { get; set; }

        public int VirtualFolderCount { get; set; }
    }

    public class TokenContainer
    {
    }

    public class UserProfileModel
    {
    }
}

namespace Daldevel.Server.ApiWrapper.Models.Gateway
{
    public class GatewayHealth
    {
    }

    public class GatewaySummary
    {
    }
}

namespace Daldevel.Server.ApiWrapper.Models.Pam.Dto
{
    public class BrokeringTreeItem
    {
    }
}

namespace Daldevel.Server.Pam.Dto
{
    public class PamCheckout
    {
        public string CredentialName { get; set; }

        public Guid ID { get; set; }

        public CheckoutStatus Status { get; set; }

        public string UserName { get; set; }
    }

    public class PamCredentialForBrokering
    {
    }
}

namespace Daldevel.Server.Managers.Pam.Enums
{
    public enum CheckoutStatus
    {
        Approved,
        CheckedOut
    }
}

namespace Daldevel.Server.Models
{
    public class UserRoamingSettingModel
    {
        public string CacheID { get; set; }

        public string Setting { get; set; }

        public UserRoamingSettingType SettingType { get; set; }
    }
}

namespace Daldevel.Server.EntryNextAction
{
    public class EntryNextAction
    {
    }
}
