using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of credentials entries, kept on the entry.
    /// </summary>
    public class CredentialsConnection
    {
        public string APIID { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string APIKey { get; set; }

        public bool AzureKeyVaultAlwaysPromptWithList { get; set; }

        public string AzureKeyVaultClientID { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string AzureKeyVaultClientSecret { get; set; }

        public string AzureKeyVaultSecretName { get; set; }

        public string AzureKeyVaultURL { get; set; }

        public bool AzureKeyVaultUseMyAccountSettings { get; set; }

        public string AzureKeyVaultUsername { get; set; }

        public string BitwardenAccountId { get; set; }

        public bool BitwardenAlwaysPromptForPassword { get; set; }

        public bool BitwardenAlwaysPromptWithList { get; set; }

        public string BitwardenCustomUrl { get; set; }

        public string BitwardenEmail { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string BitwardenPassword { get; set; }

        public bool BitwardenUseMyAccountSettings { get; set; }

        public string Cid { get; set; }

        public string ConnectionSubType { get; set; }

        public string CredentialManagerEntry { get; set; }

        public CredentialResolverConnectionType CredentialType { get; set; }

        public string Credentials { get; set; }

        public string CyberArkAccountID { get; set; }

        public string CyberArkAimApplicationId { get; set; }

        public CyberArkAimCertificateMode CyberArkAimCertificateMode { get; set; }

        public string CyberArkAimCertificateThumbprint { get; set; }

        public string CyberArkAimFolder { get; set; }

        public string CyberArkAimObject { get; set; }

        public string CyberArkAimPromptForReason { get; set; }

        public string CyberArkAimSafeName { get; set; }

        public string CyberArkAimUrl { get; set; }

        public bool CyberArkAimUseMyAccountSettings { get; set; }

        public bool CyberArkAlwaysPromptWithList { get; set; }

        public CyberArkApiVersion CyberArkApiVersion { get; set; }

        public CyberArkAuthenticationMode CyberArkAuthenticationMode { get; set; }

        public string CyberArkDomainCustomField { get; set; }

        public CyberArkDomainField CyberArkDomainField { get; set; }

        public CyberArkDomainSearchMethod CyberArkDomainSearchMethod { get; set; }

        public string CyberArkKeywords { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string CyberArkPassword { get; set; }

        public string CyberArkSafeName { get; set; }

        public string CyberArkUrl { get; set; }

        public bool CyberArkUseMyAccountSettings { get; set; }

        public string CyberArkUsername { get; set; }

        public string CyberArkVirtualDirectoryName { get; set; }

        public bool DPSAlwaysPromptWithList { get; set; }

        public string DPSCredentialId { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string DPSPassword { get; set; }

        public string DPSRepositoryID { get; set; }

        public string DPSServer { get; set; }

        public bool DPSUseAzureADAuthentication { get; set; }

        public bool DPSUseMyAccountSettings { get; set; }

        public bool DPSUseWindowsAuthentication { get; set; }

        public string DPSUsername { get; set; }

        public bool DaldevelHubAlwaysPromptWithList { get; set; }

        public string DaldevelHubEntryID { get; set; }

        public string DaldevelHubServer { get; set; }

        public bool DaldevelHubUseMyAccountSettings { get; set; }

        public string DaldevelHubUsername { get; set; }

        public string DaldevelHubVaultID { get; set; }

        public string DashlaneAccountID { get; set; }

        public bool DashlaneAlwaysPromptWithList { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string DashlanePassword { get; set; }

        public string DashlaneUKI { get; set; }

        public bool DashlaneUseMyAccountSettings { get; set; }

        public string DashlaneUsername { get; set; }

        public string Domain { get; set; }

        public CredentialHostResolvingSource HostCredentialSource { get; set; }

        public CredentialHostResolvingSource HostSource { get; set; }

        public string KasperskyAccountID { get; set; }

        public bool KasperskyAlwaysPromptForMasterPassword { get; set; }

        public bool KasperskyAlwaysPromptForPassword { get; set; }

        public bool KasperskyAlwaysPromptWithList { get; set; }

        public string KasperskyCredentialID { get; set; }

        public string KasperskyEmail { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string KasperskyMasterPassword { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string KasperskyPassword { get; set; }

        public bool KasperskyUseMyAccountSettings { get; set; }

        public string KeeperAccountId { get; set; }

        public bool KeeperAlwaysPromptForPassword { get; set; }

        public bool KeeperAlwaysPromptWithList { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string KeeperPassword { get; set; }

        public bool KeeperUseMyAccountSettings { get; set; }

        public string KeeperUsername { get; set; }

        public string LastPassAccountName { get; set; }

        public bool LastPassAlwaysPromptForPassword { get; set; }

        public LastPassModeType LastPassMode { get; set; }

        public string LastPassName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string LastPassPassword { get; set; }

        public string MetaInformation { get; set; }

        public OTPCodeSize OTPCodeSize { get; set; }

        public OTPHashAlgorithm OTPHashAlgorithm { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string OTPKey { get; set; }

        public int OTPTimeStep { get; set; }

        public string OnePasswordAccountId { get; set; }

        public bool OnePasswordAlwaysPromptForPassword { get; set; }

        public string OnePasswordDatabase { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string OnePasswordDatabasePassword { get; set; }

        public OnePasswordModeType OnePasswordMode { get; set; }

        public string OnePasswordName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string OnePasswordSecretKey { get; set; }

        public bool OnePasswordUseMyAccountSettings { get; set; }

        public string OnePasswordUsername { get; set; }

        public string OnePasswordUuid { get; set; }

        public string OnePasswordVaultID { get; set; }

        public string OnePasswordWebDomainField { get; set; }

        public OnePasswordWebEndpoint OnePasswordWebEndpoint { get; set; }

        public OnePasswordWebHostMode OnePasswordWebHostMode { get; set; }

        public string OnePasswordWebUrl { get; set; }

        public string PMProAccountID { get; set; }

        public string PMProAccountName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string PMProAuthToken { get; set; }

        public string PMProDomainOverride { get; set; }

        public int PMProPort { get; set; }

        public string PMProResourceID { get; set; }

        public string PMProResourceName { get; set; }

        public bool PMProUseMyAccountSettings { get; set; }

        public string PMProWebUrl { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string PassPortalPassword { get; set; }

        public string PassPortalPasswordClientID { get; set; }

        public string PassPortalPasswordClientName { get; set; }

        public string PassPortalPasswordCredentialName { get; set; }

        public string PassPortalPasswordDescription { get; set; }

        public string PassPortalPasswordID { get; set; }

        public string PassPortalPasswordUserName { get; set; }

        public bool PassPortalPromptForOrganizationPassphrase { get; set; }

        public bool PassPortalPromptWithPasswordList { get; set; }

        public bool PassPortalUseMyAccountSettings { get; set; }

        public string PassPortalUsername { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public PasswordListItem[] PasswordList { get; set; }

        public string PasswordListItemId { get; set; }

        public string PasswordSafeDatabase { get; set; }

        public string PasswordSafeUuid { get; set; }

        public bool PasswordStateSendAPIKeyThroughHeader { get; set; }

        public bool PasswordStateUseDefaultCredentials { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string PasswordstateAPIKey { get; set; }

        public PasswordStateApiMode PasswordstateAPIMode { get; set; }

        public string PasswordstateDomain { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string PasswordstatePassword { get; set; }

        public int PasswordstatePasswordID { get; set; }

        public int PasswordstatePasswordListID { get; set; }

        public string PasswordstatePasswordListName { get; set; }

        public string PasswordstatePasswordName { get; set; }

        public int PasswordstatePort { get; set; }

        public bool PasswordstateUseMyAccountSettings { get; set; }

        public string PasswordstateUsername { get; set; }

        public string PasswordstateWebUrl { get; set; }

        public string PleasantPasswordServerCredentialID { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string PleasantPasswordServerPassword { get; set; }

        public decimal PleasantPasswordServerPort { get; set; }

        public string PleasantPasswordServerUserName { get; set; }

        public string PleasantPasswordServerWebUrl { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string PrivateKeyOverridePassword { get; set; }

        public string PrivateKeyOverrideUsername { get; set; }

        public bool PromptForCredential { get; set; }

        public bool PromptForPassword { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string RSASecurIDPin { get; set; }

        public bool RSASecurIDUseMyAccountSettings { get; set; }

        public string RSASecurIDUsername { get; set; }

        public SecretServerCredentialMode SecretServerCredentialMode { get; set; }

        public string SecretServerDomain { get; set; }

        public string SecretServerDomainField { get; set; }

        public string SecretServerFilter { get; set; }

        public string SecretServerOrganization { get; set; }

        public string SecretServerPasswordField { get; set; }

        public string SecretServerPrivateKeyModeDomain { get; set; }

        public string SecretServerPrivateKeyModePassword { get; set; }

        public string SecretServerPrivateKeyModeUsername { get; set; }

        public string SecretServerSecretId { get; set; }

        public bool SecretServerTrimMachineDomainAfterFirstDot { get; set; }

        public bool SecretServerUseRadiusPassword { get; set; }

        public string SecretServerUsername { get; set; }

        public string SecretServerUsernameField { get; set; }

        public string SecretServerWebUrl { get; set; }

        public long StickyPasswordAccountId { get; set; }

        public string StickyPasswordAccountName { get; set; }

        public bool StickyPasswordAlwaysPromptForPassword { get; set; }

        public bool StickyPasswordAlwaysPromptWithList { get; set; }

        public string StickyPasswordCredentialUsername { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string StickyPasswordPassword { get; set; }

        public string StickyPasswordUsername { get; set; }

        public string TeamPassAccountID { get; set; }

        public bool TeamPassAlwaysPromptWithList { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string TeamPassApiKey { get; set; }

        public string TeamPassHost { get; set; }

        public bool TeamPassUsePersonalCredential { get; set; }

        public string TeamPassUsername { get; set; }

        public string TrueKeyAccountID { get; set; }

        public bool TrueKeyAlwaysPromptWithList { get; set; }

        public string TrueKeyEmail { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string TrueKeyPassword { get; set; }

        public bool UseMyAccountSettings { get; set; }

        public bool UseMyAccountSettingsForHost { get; set; }

        public string UserName { get; set; }

        public string ZohoVaultAccountID { get; set; }

        public string ZohoVaultAccountName { get; set; }

        public bool ZohoVaultAlwaysPromptForPassword { get; set; }

        public bool ZohoVaultAlwaysPromptWithList { get; set; }

        public string ZohoVaultPassphrase { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string ZohoVaultPassword { get; set; }

        public string ZohoVaultUsername { get; set; }

        public string APIUrl { get; set; }

        public string BitwardenAccountName { get; set; }

        public BitwardenHostMode BitwardenHostMode { get; set; }

        public bool CanUseInsecure { get; set; }

        public string ClearTextConnectionString { get; set; }

        public string ConnectionString { get; set; }

        public string CyberArkAAMConnectionID { get; set; }

        public bool CyberArkAppendRSASecurIDCodeToPassword { get; set; }

        public bool CyberArkAskForReason { get; set; }

        public bool CyberArkAskForTicket { get; set; }

        public string CyberArkRSASecurIDConnectionID { get; set; }

        public string CyberArkTicketingSystem { get; set; }

        public bool DPSAlwaysAskPassword { get; set; }

        public string DPSCredentialName { get; set; }

        public string DPSRepositoryName { get; set; }

        public string DaldevelHubEntryName { get; set; }

        public string DaldevelHubVaultName { get; set; }

        public string DashlaneAccountName { get; set; }

        public ConnectionStringDataProviderType DataProviderType { get; set; }

        public ConnectionStringDataSourceType DataSourceType { get; set; }

        public CredentialEntryAction DefaultAction { get; set; }

        public bool IsEmptyEmbeddedCredentials { get; set; }

        public string KasperskyAccountName { get; set; }

        public bool KeePassAlwaysAskPassword { get; set; }

        public KeePassMethod KeePassMethod { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string KeePassPassword { get; set; }

        public bool KeePassUseMyAccountSettings { get; set; }

        public string KeepassDatabase { get; set; }

        public string KeepassKeyfile { get; set; }

        public string KeeperAccountName { get; set; }

        public bool LastPassAlwaysPromptWithList { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string MnemonicPassword { get; set; }

        public string OTPQRCodeAccountName { get; set; }

        public string OTPQRCodeApplicationName { get; set; }

        public string OnePasswordAccountName { get; set; }

        public string PassPortalEndPoint { get; set; }

        public PassPortalHostMode PassPortalHostMode { get; set; }

        public string PassPortalOrganizationPassphrase { get; set; }

        public PasswordListSortPriority PasswordListSortPriority { get; set; }

        public string PasswordSafeGroup { get; set; }

        public string PasswordSafeTitle { get; set; }

        public string PasswordstatePasswordListCustomImage { get; set; }

        public string PleasantPasswordServerCredentialName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        public string SecretServerName { get; set; }

        public string SecretServerTemplate { get; set; }

        public string TeamPassAccount { get; set; }

        public string TrueKeyAccountTitle { get; set; }

        public WebBrowserApplication WebBrowserApplication { get; set; }

        public int WebFillerPort { get; set; }

        public DataPrivateKey ToPrivateKey()
        {
            return new DataPrivateKey
            {
                PrivateKeyData = PrivateKeyData,
                PrivateKeyFileName = PrivateKeyFileName,
                PrivateKeyOverridePassword = PrivateKeyOverridePassword,
                PrivateKeyOverrideUsername = PrivateKeyOverrideUsername,
                PrivateKeyPassPhrase = PrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = PrivateKeyPromptForPassPhrase,
                PrivateKeyType = PrivateKeyType
            };
        }

        public void SetPrivateKey(DataPrivateKey dataPrivateKey)
        {
            if (dataPrivateKey == null)
            {
                return;
            }

            PrivateKeyData = dataPrivateKey.PrivateKeyData;
            PrivateKeyFileName = dataPrivateKey.PrivateKeyFileName;
            PrivateKeyOverridePassword = dataPrivateKey.PrivateKeyOverridePassword;
            PrivateKeyOverrideUsername = dataPrivateKey.PrivateKeyOverrideUsername;
            PrivateKeyPassPhrase = dataPrivateKey.PrivateKeyPassPhrase;
            PrivateKeyPromptForPassPhrase = dataPrivateKey.PrivateKeyPromptForPassPhrase;
            PrivateKeyType = dataPrivateKey.PrivateKeyType;
        }

        public CredentialsConnection Clone()
        {
            return (CredentialsConnection)MemberwiseClone();
        }

        public DataConnectionString ToConnectionString()
        {
            return new DataConnectionString
            {
                ConnectionString = ConnectionString,
                DataProviderType = DataProviderType,
                DataSourceType = DataSourceType
            };
        }

        public void SetConnectionString(DataConnectionString connectionString)
        {
            if (connectionString == null)
            {
                return;
            }

            ConnectionString = connectionString.ConnectionString;
            DataProviderType = connectionString.DataProviderType;
            DataSourceType = connectionString.DataSourceType;
        }
    }
}
