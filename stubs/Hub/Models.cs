// Stand-in for the data types of the Daldevel Hub client library (Daldevel.Hub.Clients), the
// maker's client for a Hub server that is not here: only the members the program reads and sets.
using System;
using System.Collections.Generic;
using System.IO;

namespace Daldevel.Hub.Clients
{
    public enum VaultType
    {
        Shared,
        Company = Shared,
        User,
        Private = User
    }

    public enum VaultState
    {
        Active,
        Enabled = Active
    }

    public enum PasswordTemplateEnforcement
    {
        None,
        PasswordGeneration,
        PasswordManagement
    }

    public enum ForbidResultReason
    {
        None,
        RequiresTwoFactorAuthentication,
        UserIsDisabled,
        UserNotInvited,
        OutOfLicense,
        IpFiltered
    }

    public class Audit
    {
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
    }

    public class Healthz
    {
        public string Version { get; set; }
    }

    public class SwaggerResponse
    {
        public SwaggerResponse(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    public class FileResponse
    {
        public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; set; }
        public Stream Stream { get; set; }
    }

    public class User
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool IsAdministrator { get; set; }
        public bool IsEnabled { get; set; }
        public bool CanAccessOffline { get; set; }
        public Audit Audit { get; set; }
    }

    public class SystemPermission
    {
        public bool ManageEntryTemplates { get; set; }
        public bool ManagePasswordTemplates { get; set; }
    }

    public class AuthenticatedUser : User
    {
        public Guid VaultId { get; set; }
        public SystemPermission SystemPermission { get; set; }
    }

    public class AuthenticationResult
    {
        public AuthenticatedUser AuthenticatedUser { get; set; }
        public string EncryptedHubKey { get; set; }
    }

    public class UserHistory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class Group
    {
        public Guid Id { get; set; }
        public ICollection<Guid> UserIds { get; set; } = new List<Guid>();
    }

    public class VaultPermission
    {
        public bool AddEntries { get; set; }
        public bool EditEntries { get; set; }
        public bool DeleteEntries { get; set; }
        public bool ExecuteEntries { get; set; }
        public bool ExportEntries { get; set; }
        public bool ManageAttachments { get; set; }
        public bool ManageDocumentation { get; set; }
        public bool ViewActivityLogs { get; set; }
        public bool ViewEntryHistory { get; set; }
        public bool ViewPassword { get; set; }
        public bool ViewPasswordHistory { get; set; }

        /// <summary>
        /// Grants here every right the other grants; returns this permission.
        /// </summary>
        public VaultPermission Merge(VaultPermission other)
        {
            AddEntries |= other.AddEntries;
            EditEntries |= other.EditEntries;
            DeleteEntries |= other.DeleteEntries;
            ExecuteEntries |= other.ExecuteEntries;
            ExportEntries |= other.ExportEntries;
            ManageAttachments |= other.ManageAttachments;
            ManageDocumentation |= other.ManageDocumentation;
            ViewActivityLogs |= other.ViewActivityLogs;
            ViewEntryHistory |= other.ViewEntryHistory;
            ViewPassword |= other.ViewPassword;
            ViewPasswordHistory |= other.ViewPasswordHistory;
            return this;
        }

        public void AllowAll()
        {
            Merge(new VaultPermission
            {
                AddEntries = true, EditEntries = true, DeleteEntries = true, ExecuteEntries = true, ExportEntries = true,
                ManageAttachments = true, ManageDocumentation = true, ViewActivityLogs = true, ViewEntryHistory = true,
                ViewPassword = true, ViewPasswordHistory = true
            });
        }
    }

    public class VaultPermissions
    {
        /// <summary>Keyed by user ID as text.</summary>
        public IDictionary<string, VaultPermission> Users { get; set; } = new Dictionary<string, VaultPermission>();
        /// <summary>Keyed by group ID as text.</summary>
        public IDictionary<string, VaultPermission> Groups { get; set; } = new Dictionary<string, VaultPermission>();
    }

    public class Vault
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public VaultType Type { get; set; }
        public VaultState State { get; set; }
        public VaultPermissions VaultPermissions { get; set; } = new VaultPermissions();
    }

    public class EntryMetadata
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Version { get; set; }
        public string SensitiveKey { get; set; }
        public string PasswordKey { get; set; }
    }

    public class Entry
    {
        public Guid Id { get; set; }
        public EntryMetadata Metadata { get; set; }
        /// <summary>The entry encrypted with the hub key, as the client stores it.</summary>
        public string Data { get; set; }
        public Audit Audit { get; set; }
    }

    public class EntryTemplate : Entry
    {
    }

    /// <summary>
    /// Answer to a key request: the entry's key for sensitives or for passwords, Base64.
    /// </summary>
    public class EntryKey
    {
        public string SensitiveKey { get; set; }
        public string PasswordKey { get; set; }
    }

    public class DeletedEntry
    {
        public Guid EntryId { get; set; }
        public string Name { get; set; }
        public Audit Audit { get; set; }
    }

    public class RecentEntry
    {
        public Guid EntryId { get; set; }
        public Guid VaultId { get; set; }
        public Entry Entry { get; set; }
        public DateTime Date { get; set; }
    }

    public class EntryOverride
    {
        public Guid EntryId { get; set; }
        public Guid VaultId { get; set; }
        public string Data { get; set; }
    }

    public class MoveRequest
    {
        public Guid SourceVaultId { get; set; }
        public Guid SourceEntryId { get; set; }
        public Guid DestinationVaultId { get; set; }
        public Entry DestinationEntry { get; set; }
    }

    public class AttachmentMetadata
    {
        public string Name { get; set; }
        public string Filename { get; set; }
        public long FileSize { get; set; }
        public string MimeType { get; set; }
        public string DataKey { get; set; }
        public string PasswordKey { get; set; }
    }

    public class Attachment
    {
        public Guid Id { get; set; }
        public AttachmentMetadata Metadata { get; set; }
        public string Data { get; set; }
    }

    public class HandbookPage
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Data { get; set; }
    }

    public class HandbookPageHistory : HandbookPage
    {
        public int Version { get; set; }
        public Audit Audit { get; set; }
    }

    public class Log
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public DateTime DateTime { get; set; }
        public string Message { get; set; }
        public ICollection<string> Arguments { get; set; } = new List<string>();
    }

    public class PasswordTemplate
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int MinPasswordLength { get; set; }
        public bool LowercaseCharUsage { get; set; }
        public int? MinLowercaseLetterCount { get; set; }
        public bool UppercaseCharUsage { get; set; }
        public int? MinUppercaseLetterCount { get; set; }
        public bool DigitCharUsage { get; set; }
        public int? MinDigitCharCount { get; set; }
        public string CustomChars { get; set; }
        public int? MinCustomCharCount { get; set; }
        public string ExcludedChars { get; set; }
        public int? MinSymbolCharCount { get; set; }
    }

    public class IntegrationConfiguration
    {
        public string MinimalRDMVersion { get; set; }
        public string MaximalRDMVersion { get; set; }
    }

    public class ServerConfiguration
    {
        public IntegrationConfiguration Integration { get; set; }
    }

    public class SystemSettings
    {
        public Guid Id { get; set; }
        public Guid? PasswordTemplateId { get; set; }
        public PasswordTemplateEnforcement PasswordTemplateEnforcement { get; set; }
    }
}
