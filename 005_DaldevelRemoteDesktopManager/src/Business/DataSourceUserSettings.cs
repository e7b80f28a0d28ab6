using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A user's own settings for a data source: the accounts of the password vaults and services they use.
    /// </summary>
    public class DataSourceUserSettings
    {
        public string AzureKeyVaultClientID { get; set; }

        public string AzureKeyVaultClientSecret { get; set; }

        public string BitwardenPassword { get; set; }

        public string BitwardenUsername { get; set; }

        public string BoxNetPassword { get; set; }

        public string BoxNetUsername { get; set; }

        public string CyberArkAimApplicationID { get; set; }

        public CyberArkAimCertificateMode CyberArkAimCertificateMode { get; set; }

        public string CyberArkAimCertificateThumbprint { get; set; }

        public bool CyberArkAppendRSASecurIDCodeToPassword { get; set; }

        public string CyberArkPassword { get; set; }

        public string CyberArkRSASecurIDConnectionID { get; set; }

        public string CyberArkUsername { get; set; }

        public string DPSPassword { get; set; }

        public string DPSUsername { get; set; }

        public string DashlanePassword { get; set; }

        public string DashlaneUki { get; set; }

        public string DashlaneUsername { get; set; }

        public string GoogleDriveRefreshToken { get; set; }

        public string GoogleDriveUsername { get; set; }

        public string HubUsername { get; set; }

        public bool IsEmpty { get; set; }

        public string KasperskyEmail { get; set; }

        public string KasperskyMasterPassword { get; set; }

        public string KasperskyPassword { get; set; }

        public string KeePassFilename { get; set; }

        public string KeePassKeyfile { get; set; }

        public bool KeePassOpenFromUrl { get; set; }

        public string KeePassPassword { get; set; }

        public string KeePassServerPassword { get; set; }

        public string KeePassServerUsername { get; set; }

        public string KeeperPassword { get; set; }

        public string KeeperUsername { get; set; }

        public string OnePasswordPassword { get; set; }

        public string OnePasswordSecretKey { get; set; }

        public string OnePasswordUsername { get; set; }

        /// <summary>
        /// The tokens of PMProTokenList as an array (a copy; setting it replaces the list).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public PMProToken[] PMProTokenArray
        {
            get { return PMProTokenList.ToArray(); }
            set { PMProTokenList = new List<PMProToken>(value ?? new PMProToken[0]); }
        }

        public List<PMProToken> PMProTokenList { get; set; } = new List<PMProToken>();

        public string PassPortalPassword { get; set; }

        public string RSASecurIDPin { get; set; }

        public string RSASecurIDUsername { get; set; }

        public string PassPortalUsername { get; set; }

        public string PasswordstateCredentialID { get; set; }

        public CredentialMode PasswordstateCredentialMode { get; set; }

        public string PasswordstateDomain { get; set; }

        public string PasswordstatePassword { get; set; }

        public string PasswordstateUsername { get; set; }

        public string PleasantPasswordServerPassword { get; set; }

        public decimal PleasantPasswordServerPort { get; set; }

        public string PleasantPasswordServerUserName { get; set; }

        public string PleasantPasswordServerWebUrl { get; set; }

        public string SecretServerUsername { get; set; }

        public string SecurityProviderName { get; set; }

        public string SecurityProviderSettings { get; set; }

        public string TeamPassApiKey { get; set; }

        public DataSourceUserSettings Clone()
        {
            var clone = (DataSourceUserSettings)MemberwiseClone();
            clone.PMProTokenList = new List<PMProToken>(PMProTokenList);
            return clone;
        }

        public string ToXml()
        {
            return SerializationManager.SaveObjectToString(this);
        }
    }
}
