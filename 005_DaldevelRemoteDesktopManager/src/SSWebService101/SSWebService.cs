namespace Daldevel.RemoteDesktopManager.SSWebService101 {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    
    /// <summary>
    /// SOAP client of the Secret Server web service (token sign-in; the caller sets Url). Only the
    /// calls the program makes.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="SSWebServiceSoap", Namespace="urn:thesecretserver.com")]
    public partial class SSWebService : SoapHttpClientProtocol {
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/GetCheckOutStatus", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public GetCheckOutStatusResult GetCheckOutStatus(string token, int secretId) {
            return (GetCheckOutStatusResult)this.Invoke("GetCheckOutStatus", new object[] { token, secretId })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/WhoAmI", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public UserInfoResult WhoAmI(string token) {
            return (UserInfoResult)this.Invoke("WhoAmI", new object[] { token })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/CheckIn", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public WebServiceResult CheckIn(string token, int secretId) {
            return (WebServiceResult)this.Invoke("CheckIn", new object[] { token, secretId })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/DownloadFileAttachmentByItemId", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public FileDownloadResult DownloadFileAttachmentByItemId(string token, int secretId, int secretItemId) {
            return (FileDownloadResult)this.Invoke("DownloadFileAttachmentByItemId", new object[] { token, secretId, secretItemId })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/GetSecretLegacy", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public GetSecretResult GetSecretLegacy(string token, int secretId) {
            return (GetSecretResult)this.Invoke("GetSecretLegacy", new object[] { token, secretId })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/GetSecret", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public GetSecretResult GetSecret(string token, int secretId, bool? loadSettingsAndPermissions, CodeResponse[] codeResponses) {
            return (GetSecretResult)this.Invoke("GetSecret", new object[] { token, secretId, loadSettingsAndPermissions, codeResponses })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/SearchFolders", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public SearchFolderResult SearchFolders(string token, string folderName) {
            return (SearchFolderResult)this.Invoke("SearchFolders", new object[] { token, folderName })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/SearchSecrets", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public SearchSecretsResult SearchSecrets(string token, string searchTerm, bool includeDeleted, bool includeRestricted) {
            return (SearchSecretsResult)this.Invoke("SearchSecrets", new object[] { token, searchTerm, includeDeleted, includeRestricted })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/GetTokenIsValid", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public TokenIsValidResult GetTokenIsValid(string token) {
            return (TokenIsValidResult)this.Invoke("GetTokenIsValid", new object[] { token })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/Authenticate", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public AuthenticateResult Authenticate(string username, string password, string organization, string domain) {
            return (AuthenticateResult)this.Invoke("Authenticate", new object[] { username, password, organization, domain })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/AuthenticateRADIUS", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public AuthenticateResult AuthenticateRADIUS(string username, string password, string organization, string domain, string radiusPassword) {
            return (AuthenticateResult)this.Invoke("AuthenticateRADIUS", new object[] { username, password, organization, domain, radiusPassword })[0];
        }
    }
}
