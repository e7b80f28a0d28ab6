using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of web entries, kept on the entry.
    /// </summary>
    public class WebConnection : IWebConnection
    {
        public WebBrowserAuthenticationMode AuthenticationMode { get; set; }

        public int AutoFillDelay { get; set; }

        public bool AutoFillLogin { get; set; }

        public bool AutoSubmit { get; set; }

        public bool AutomaticRefresh { get; set; }

        public int AutomaticRefreshTime { get; set; }

        public WebCustomAutoFillHtmlItem[] CustomAutoFillHtmlItems { get; set; }

        public int DelayedRefreshTime { get; set; }

        public string Domain { get; set; }

        public string DomainControlId { get; set; }

        public bool EnableAutoFillDelay { get; set; }

        public bool EnableWebBrowserExtension { get; set; }

        public EquivalentUrlItem[] EquivalentUrlItems { get; set; }

        public bool ForceHttps { get; set; }

        public string FormId { get; set; }

        public string MobileDomainControlId { get; set; }

        public string MobileFormId { get; set; }

        public string MobileOTPControlId { get; set; }

        public string MobilePasswordControlId { get; set; }

        public string MobileSubmitControlId { get; set; }

        public string MobileUserNameControlId { get; set; }

        public string OTPAccount { get; set; }

        public string OTPApplication { get; set; }

        public OTPCodeSize OTPCodeSize { get; set; }

        public string OTPControlId { get; set; }

        public string OTPCredentialId { get; set; }

        public OTPHashAlgorithm OTPHashAlgorithm { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string OTPKey { get; set; }

        public string OTPPrivateVaultSearchString { get; set; }

        public int OTPTimeStep { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public string PasswordControlId { get; set; }

        public bool ShowFavicon { get; set; }

        public bool ShowToolbar { get; set; }

        public bool ShowUrl { get; set; }

        public string SubmitControlId { get; set; }

        public WebTabPageMode TabPageMode { get; set; }

        public bool UrlEncodeBasicAuthentication { get; set; }

        public string UserName { get; set; }

        public string UserNameControlId { get; set; }

        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareType { get; set; }

        public string CustomJavaScript { get; set; }

        public string RegularExpression { get; set; }

        /// <summary>
        /// The address the browser opens, with the account it signs in with.
        /// </summary>
        public string WebBrowserUrl { get; set; }

        public string WebBrowserUserName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string WebBrowserPassword { get; set; }

        public string WebBrowserDomain { get; set; }

        public bool CanAutoFill => AutoFillLogin && !string.IsNullOrEmpty(WebBrowserUrl);

        public bool SubmitWithoutUserName => string.IsNullOrEmpty(WebBrowserUserName);
    }
}
