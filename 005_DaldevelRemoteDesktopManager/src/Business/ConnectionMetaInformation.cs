using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using System.Linq;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of connection meta information entries, kept on the entry.
    /// </summary>
    public class ConnectionMetaInformation
    {
        public string Address { get; set; }

        public DefaultBoolean AllowMultipleConnections { get; set; }

        public string Architecture { get; set; }

        public string AssetTag { get; set; }

        public string AssociatedEmail { get; set; }

        public string BirthdayDateTimeString { get; set; }

        public string Blade { get; set; }

        public string BladeDetails { get; set; }

        public int CPUCoreCount { get; set; }

        public string Cell { get; set; }

        public string City { get; set; }

        public string Company { get; set; }

        public string ConnectionSubType { get; set; }

        public string ContactDomain { get; set; }

        public string ContactLinkID { get; set; }

        public ContactMode ContactMode { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string ContactPassword { get; set; }

        public ContactConnectionType ContactType { get; set; }

        public string ContactUsername { get; set; }

        public string Country { get; set; }

        public string Cpu { get; set; }

        public bool CustomField1Hidden { get; set; }

        public string CustomField1Title { get; set; }

        public string CustomField1Value { get; set; }

        public bool CustomField2Hidden { get; set; }

        public string CustomField2Title { get; set; }

        public string CustomField2Value { get; set; }

        public bool CustomField3Hidden { get; set; }

        public string CustomField3Title { get; set; }

        public string CustomField3Value { get; set; }

        public bool CustomField4Hidden { get; set; }

        public string CustomField4Title { get; set; }

        public string CustomField4Value { get; set; }

        public bool CustomField5Hidden { get; set; }

        public string CustomField5Title { get; set; }

        public string CustomField5Value { get; set; }

        public CustomFieldEntity[] CustomFieldEntities { get; set; }

        public string[] CustomServerFeatureRoles { get; set; }

        public string CustomerNumber { get; set; }

        public string CustomerNumberLabel { get; set; }

        public string Domain { get; set; }

        public string Drives { get; set; }

        public string Email { get; set; }

        public DateTime? Expiration { get; set; }

        public string Fax { get; set; }

        public string FirstName { get; set; }

        public Gender Gender { get; set; }

        public string Hardware { get; set; }

        public bool HasContact { get; set; }

        public HyperVVersion HyperVVersion { get; set; }

        public string IP { get; set; }

        public bool IsHyperVServer { get; set; }

        public bool IsTerminalServer { get; set; }

        public bool IsVMwareServer { get; set; }

        public bool IsVirtualMachine { get; set; }

        public bool IsXenServer { get; set; }

        public string Keywords { get; set; } = string.Empty;

        public string LastName { get; set; }

        public int LogicalCPUCount { get; set; }

        public string MAC { get; set; }

        public string MachineName { get; set; }

        public string Manufacturer { get; set; }

        public string Memory { get; set; }

        public string MiddleName { get; set; }

        public string ModelInformation { get; set; }

        public string Monitors { get; set; }

        public string Notes { get; set; }

        public string OS { get; set; }

        public RecoveryCodeItem[] OTPRecoveryCodes { get; set; }

        public PasswordHistory[] PasswordHistory { get; set; } = new PasswordHistory[0];

        public string Phone { get; set; }

        public string Prefix { get; set; }

        public DateTime? PurchaseDate { get; set; }

        public string Rack { get; set; }

        public string SafePasswordHistory { get; set; }

        public string SerialNumber { get; set; }

        public string[] ServerFeatureRoles { get; set; }

        public string ServerHomePageUrl { get; set; }

        public string ServerRemoteManagementUrl { get; set; }

        public string ServiceTag { get; set; }

        public string Site { get; set; }

        public string Skype { get; set; }

        public int SocketCount { get; set; }

        public string SocketType { get; set; }

        public string Softwares { get; set; }

        public string State { get; set; }

        public string SupportServiceLevel { get; set; }

        public string Title { get; set; }

        public string UPN { get; set; }

        public string Vendor { get; set; }

        public string VendorLinkID { get; set; }

        public VendorMode VendorMode { get; set; }

        public string Version { get; set; }

        public string VirtualMachineName { get; set; }

        public string VirtualMachineType { get; set; }

        public DateTime? Warranty { get; set; }

        public string Website { get; set; }

        public string WorkPhone { get; set; }

        public string ZipCode { get; set; }

        public bool IsJumpHost { get; set; }

        public bool JumpForceNewSession { get; set; }

        public string NameLabel { get; set; }

        public ConnectionMetaInformation Clone()
        {
            return (ConnectionMetaInformation)MemberwiseClone();
        }

        public List<PasswordHistory> ClonePasswordHistoryList()
        {
            return PasswordHistory.Select(h => new PasswordHistory
            {
                IsRevealed = h.IsRevealed,
                ItemID = h.ItemID,
                LoggedModifiedBy = h.LoggedModifiedBy,
                ModifiedBy = h.ModifiedBy,
                ModifiedDateTimeString = h.ModifiedDateTimeString,
                Password = h.Password
            }).ToList();
        }

        /// <summary>
        /// Keeps a password in the history, newest first. A password equal to the newest one is not
        /// kept twice, except the previous password of an entry (previous), which is always kept.
        /// </summary>
        public void SavePasswordHistory(string password, bool previous = false)
        {
            if (string.IsNullOrEmpty(password))
            {
                return;
            }

            if (!previous && PasswordHistory.Length > 0 && PasswordHistory[0].Password == password)
            {
                return;
            }

            var entry = new PasswordHistory
            {
                ItemID = Guid.NewGuid().ToString(),
                ModifiedBy = Environment.UserName,
                ModifiedDateTime = DateTime.Now,
                Password = password
            };
            PasswordHistory = new[] { entry }.Concat(PasswordHistory).ToArray();
        }

        /// <summary>
        /// The account kept for the contact.
        /// </summary>
        public CredentialInfo ToContactCredentialInfo()
        {
            return new CredentialInfo
            {
                Domain = ContactDomain,
                Password = ContactPassword,
                UserName = ContactUsername
            };
        }

        public void FromContactCredentialInfo(CredentialInfo credentialInfo)
        {
            if (credentialInfo == null)
            {
                return;
            }

            ContactDomain = credentialInfo.Domain;
            ContactPassword = credentialInfo.Password;
            ContactUsername = credentialInfo.UserName;
        }

        /// <summary>
        /// Keeps the passwords of a password list in the history.
        /// </summary>
        public void SavePasswordHistory(PasswordListItem[] passwordList)
        {
            if (passwordList == null)
            {
                return;
            }

            foreach (var item in passwordList)
            {
                SavePasswordHistory(item.Password);
            }
        }
    }
}
