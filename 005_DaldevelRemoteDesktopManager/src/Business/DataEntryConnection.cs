using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of data entry entries, kept on the entry.
    /// </summary>
    public class DataEntryConnection : IWebConnection
    {
        public DataEntryAlarmValue[] Alarms { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string ApplicationSendKeyPassword { get; set; }

        public string ApplicationSendKeyPath { get; set; }

        public string ApplicationSendKeyUsername { get; set; }

        public string BankAccountAddress { get; set; }

        public string BankAccountNumber { get; set; }

        public string BankAccountOwner { get; set; }

        public string BankAccountType { get; set; }

        public string BankBranch { get; set; }

        public string BankContact { get; set; }

        public string BankName { get; set; }

        public string BankPhone { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string BankPin { get; set; }

        public string BankRoutingNumber { get; set; }

        public string BankSWIFT { get; set; }

        public WebBrowserApplication BrowserApplication { get; set; }

        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareTypeWeb { get; set; }

        public string ClearTextSecureNote { get; set; }

        /// <summary>
        /// The kinds of the data entry as they are stored; the same list as ConnectionTypes.
        /// </summary>
        public DataEntryConnectionTypeInfo[] ConnectionTypeInfos
        {
            get { return ConnectionTypes.ToArray(); }
            set { ConnectionTypes = value == null ? new List<DataEntryConnectionTypeInfo>() : value.ToList(); }
        }

        [XmlIgnore]
        public List<DataEntryConnectionTypeInfo> ConnectionTypes { get; set; } = new List<DataEntryConnectionTypeInfo>();

        public string CredentialConnectionGroup { get; set; }

        public string CredentialConnectionID { get; set; }

        public string CredentialDynamicValue { get; set; }

        public string CreditCardCustomerServicePhone { get; set; }

        public DateTime? CreditCardExpirationDate { get; set; }

        public string CreditCardExpirationMonth { get; set; }

        public string CreditCardExpirationYear { get; set; }

        public bool CreditCardHideSensitive { get; set; }

        public string CreditCardInternationalServicePhone { get; set; }

        public string CreditCardIssuingBank { get; set; }

        public string CreditCardNumber { get; set; }

        public string CreditCardOwner { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string CreditCardPassword { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string CreditCardPin { get; set; }

        public string CreditCardSecureCode { get; set; }

        public string CreditCardSecurity { get; set; }

        public string CreditCardType { get; set; }

        public string CreditCardValidFromMonth { get; set; }

        public string CreditCardValidFromYear { get; set; }

        public string CreditCardVerifiedBy { get; set; }

        public DataEntryCryptocurrencyStorageSettings CryptocurrencyStorage { get; set; } = new DataEntryCryptocurrencyStorageSettings();

        public WebCustomAutoFillHtmlItem[] CustomAutoFillHtmlItems { get; set; }

        public DataEntryAction DefaultAction { get; set; }

        public string Domain { get; set; }

        public string DomainHtmlElementName { get; set; }

        public DataEntryDoorCodeValue[] DoorCodes { get; set; }

        public string DownloadUrl { get; set; }

        public string Email { get; set; }

        public EmailAuthenticationType EmailIMAPAuthentication { get; set; }

        public string EmailIMAPHostName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string EmailIMAPPassword { get; set; }

        public int EmailIMAPPort { get; set; }

        public bool EmailIMAPSSL { get; set; }

        public string EmailIMAPUserName { get; set; }

        public EmailAuthenticationType EmailPOP3Authentication { get; set; }

        public string EmailPOP3HostName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string EmailPOP3Password { get; set; }

        public int EmailPOP3Port { get; set; }

        public bool EmailPOP3SSL { get; set; }

        public string EmailPOP3UserName { get; set; }

        public bool EmailSMIME { get; set; }

        public EmailAuthenticationType EmailSMTPAuthentication { get; set; }

        public string EmailSMTPHostName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string EmailSMTPPassword { get; set; }

        public int EmailSMTPPort { get; set; }

        public bool EmailSMTPRequiresAuthentication { get; set; }

        public bool EmailSMTPSSL { get; set; }

        public bool EmailSMTPUseSamesAsIncoming { get; set; }

        public string EmailSMTPUserName { get; set; }

        public string EmailYourName { get; set; }

        public string Employee { get; set; }

        public bool EnableWebBrowserExtension { get; set; }

        public EquivalentUrlItem[] EquivalentUrlItems { get; set; }

        public string Host { get; set; }

        public DataEntryOtherValue[] Others { get; set; }

        public string PassportCountryCode { get; set; }

        public DateTime PassportExpiration { get; set; }

        public string PassportFirstName { get; set; }

        public Gender PassportGender { get; set; }

        public string PassportLastName { get; set; }

        public string PassportMiddleName { get; set; }

        public string PassportNumber { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public bool PasswordForAdministrator { get; set; }

        public string PasswordHtmlElementName { get; set; }

        public string PersonalConnectionID { get; set; }

        public string PrivateVaultSearchString { get; set; }

        public string SafeDepositAddress { get; set; }

        public string SafeDepositBoxNumber { get; set; }

        public string SafeDepositCustomerServiceNumber { get; set; }

        public string SafeDepositInstitution { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string SafeDepositPasscode { get; set; }

        public bool SecureNoteIsProtected { get; set; }

        public string SecureNoteRtf { get; set; }

        public SecureNoteType SecureNoteType { get; set; }

        public string SecurityAnswer1 { get; set; }

        public string SecurityAnswer2 { get; set; }

        public string SecurityAnswer3 { get; set; }

        public string SecurityAnswer4 { get; set; }

        public string SecurityAnswer5 { get; set; }

        public string SecurityQuestion1 { get; set; }

        public string SecurityQuestion2 { get; set; }

        public string SecurityQuestion3 { get; set; }

        public string SecurityQuestion4 { get; set; }

        public string SecurityQuestion5 { get; set; }

        public string SendKeyCredentialConnectionID { get; set; }

        public string Software { get; set; }

        public string SoftwareEmail { get; set; }

        public DateTime? SoftwareExpiration { get; set; }

        public DefaultBoolean SoftwareHidden { get; set; }

        public int SoftwareLicenseCount { get; set; }

        public DateTime? SoftwarePurchase { get; set; }

        public string SoftwareSerials { get; set; }

        public string SoftwareUserName { get; set; }

        public string SoftwareVersion { get; set; }

        public string SubmitHtmlElementName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string UnsafeCreditCardPin { get; set; }

        public string Url { get; set; }

        public string UrlMain => Url;

        public string UserName { get; set; }

        public string UsernameHtmlElementName { get; set; }

        public string WalletDriverLicense { get; set; }

        public string WalletMembership { get; set; }

        public string WalletSocialSecurityNumber { get; set; }

        public DataEntryWalletType WalletType { get; set; }

        public WebBrowserApplication WebBrowserApplication { get; set; }

        public string WebDomain { get; set; }

        public string WebDomainHtmlElementName { get; set; }

        public bool WebEnableWebBrowserExtension { get; set; }

        public string WebFormIdHtmlElementName { get; set; }

        public string WebOTPAccount { get; set; }

        public string WebOTPApplication { get; set; }

        public OTPCodeSize WebOTPCodeSize { get; set; }

        public string WebOTPCredentialId { get; set; }

        public OTPHashAlgorithm WebOTPHashAlgorithm { get; set; }

        public string WebOTPHtmlElementName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string WebOTPKey { get; set; }

        public string WebOTPPrivateVaultSearchString { get; set; }

        public int WebOTPTimeStep { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string WebPassword { get; set; }

        public bool WebPasswordForAdministrator { get; set; }

        public string WebPasswordHtmlElementName { get; set; }

        public string WebRegularExpression { get; set; }

        public string WebSubmitHtmlElementName { get; set; }

        public string WebUserName { get; set; }

        public string WebUsernameHtmlElementName { get; set; }

        public string WifiAirPortId { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string WifiAttachedStoragePassword { get; set; }

        public string WifiBaseStationName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string WifiBaseStationPassword { get; set; }

        public string WifiNetworkName { get; set; }

        public string WifiServerIpAddress { get; set; }

        public string WifiSupportPhoneNumber { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string WifiWirelessNetworkPassword { get; set; }

        public WifiSecurity WifiWirelessSecurity { get; set; }

        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareTypeAccount { get; set; }

        public string CredentialDynamicDescription { get; set; }

        public string CustomJavaScript { get; set; }

        public string RegularExpression { get; set; }

        public static string GetEquivalentUrlDescription(EquivalentUrlItem[] equivalentUrlItems)
        {
            return equivalentUrlItems == null ? string.Empty : string.Join(Environment.NewLine, equivalentUrlItems.Where(i => !string.IsNullOrEmpty(i.Url)).Select(i => i.Url));
        }

        /// <summary>
        /// The kind of the data entry: its one kind, Generic when it has several, None when none.
        /// </summary>
        public DataEntryConnectionType CommonConnectionType()
        {
            switch (ConnectionTypes.Count)
            {
                case 0:
                    return DataEntryConnectionType.None;
                case 1:
                    return ConnectionTypes[0].DataEntryConnectionType;
                default:
                    return DataEntryConnectionType.Generic;
            }
        }

        public string CommonConnectionSubType()
        {
            return ConnectionTypes.Count == 1 ? ConnectionTypes[0].SubConnectionType ?? string.Empty : string.Empty;
        }

        public DataEntryConnectionTypeInfo Find(DataEntryConnectionType connectionType, string subConnectionType = null)
        {
            return ConnectionTypes.FirstOrDefault(t => t.DataEntryConnectionType == connectionType
                && (subConnectionType == null || string.Equals(t.SubConnectionType ?? string.Empty, subConnectionType, StringComparison.OrdinalIgnoreCase)));
        }

        public bool HasType(DataEntryConnectionType connectionType)
        {
            return ConnectionTypes.Any(t => t.DataEntryConnectionType == connectionType);
        }

        /// <summary>
        /// The alarm codes; an entry of the older format keeps them as XML in the data of its alarm kind.
        /// </summary>
        public DataEntryAlarmValue[] GetDataEntryAlarmValues()
        {
            return GetValues(Alarms, DataEntryConnectionType.Alarms);
        }

        public DataEntryDoorCodeValue[] GetDataEntryDoorCodeValues()
        {
            return DoorCodes ?? new DataEntryDoorCodeValue[0];
        }

        /// <summary>
        /// The custom values; an entry of the older format keeps them as XML in the data of its other kind.
        /// </summary>
        public DataEntryOtherValue[] GetDataEntryOtherValues()
        {
            return GetValues(Others, DataEntryConnectionType.Other);
        }

        private T[] GetValues<T>(T[] values, DataEntryConnectionType connectionType)
        {
            var legacy = Find(connectionType)?.SafeData;
            if (!string.IsNullOrEmpty(legacy))
            {
                return SerializationManager.LoadObjectFromString<T[]>(legacy, true) ?? new T[0];
            }

            return values ?? new T[0];
        }

        WebBrowserAuthenticationMode IWebConnection.AuthenticationMode => default(WebBrowserAuthenticationMode);

        int IWebConnection.AutoFillDelay => 0;

        bool IWebConnection.AutoFillLogin => WebEnableWebBrowserExtension;

        bool IWebConnection.AutomaticRefresh => false;

        int IWebConnection.AutomaticRefreshTime => 0;

        bool IWebConnection.AutoSubmit => !string.IsNullOrEmpty(WebSubmitHtmlElementName);

        bool IWebConnection.CanAutoFill => WebEnableWebBrowserExtension && !string.IsNullOrEmpty(Url);

        WebCustomAutoFillHtmlItem[] IWebConnection.CustomAutoFillHtmlItems => CustomAutoFillHtmlItems;

        int IWebConnection.DelayedRefreshTime => 0;

        string IWebConnection.DomainControlId => WebDomainHtmlElementName;

        bool IWebConnection.EnableAutoFillDelay => false;

        string IWebConnection.FormId => WebFormIdHtmlElementName;

        OTPCodeSize IWebConnection.OTPCodeSize => WebOTPCodeSize;

        string IWebConnection.OTPCredentialId => WebOTPCredentialId;

        OTPHashAlgorithm IWebConnection.OTPHashAlgorithm => WebOTPHashAlgorithm;

        string IWebConnection.OTPKey => WebOTPKey;

        string IWebConnection.OTPPrivateVaultSearchString => WebOTPPrivateVaultSearchString;

        int IWebConnection.OTPTimeStep => WebOTPTimeStep;

        string IWebConnection.PasswordControlId => WebPasswordHtmlElementName;

        bool IWebConnection.ShowFavicon => true;

        bool IWebConnection.ShowToolbar => true;

        string IWebConnection.SubmitControlId => WebSubmitHtmlElementName;

        bool IWebConnection.SubmitWithoutUserName => string.IsNullOrEmpty(WebUserName);

        bool IWebConnection.UrlEncodeBasicAuthentication => false;

        string IWebConnection.UserNameControlId => WebUsernameHtmlElementName;

        string IWebConnection.WebBrowserDomain => WebDomain;

        string IWebConnection.WebBrowserPassword => WebPassword;

        string IWebConnection.WebBrowserUrl => Url;

        string IWebConnection.WebBrowserUserName => WebUserName;
    }
}
