namespace Daldevel.RemoteDesktopManager.SSWinAuthWebService101 {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    
    /// <summary>
    /// SOAP client of the Secret Server web service with Windows authentication (the caller sets
    /// Url and Credentials). Only the calls the program makes.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="SSWinAuthWebServiceSoap", Namespace="urn:thesecretserver.com")]
    public partial class SSWinAuthWebService : SoapHttpClientProtocol {
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/GetSecretLegacy", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public GetSecretResult GetSecretLegacy(int secretId) {
            return (GetSecretResult)this.Invoke("GetSecretLegacy", new object[] { secretId })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/SearchFolders", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public SearchFolderResult SearchFolders(string folderName) {
            return (SearchFolderResult)this.Invoke("SearchFolders", new object[] { folderName })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/SearchSecrets", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public SearchSecretsResult SearchSecrets(string searchTerm, bool includeDeleted, bool includeRestricted) {
            return (SearchSecretsResult)this.Invoke("SearchSecrets", new object[] { searchTerm, includeDeleted, includeRestricted })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/SearchSecretsLegacy", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public SearchSecretsResult SearchSecretsLegacy(string searchTerm) {
            return (SearchSecretsResult)this.Invoke("SearchSecretsLegacy", new object[] { searchTerm })[0];
        }
        
        [SoapDocumentMethodAttribute("urn:thesecretserver.com/ValidateTwoFactor", RequestNamespace="urn:thesecretserver.com", ResponseNamespace="urn:thesecretserver.com", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public WebServiceResult ValidateTwoFactor(string code) {
            return (WebServiceResult)this.Invoke("ValidateTwoFactor", new object[] { code })[0];
        }
    }
}
