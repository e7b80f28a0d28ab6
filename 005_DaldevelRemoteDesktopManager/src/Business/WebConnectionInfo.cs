namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The web side of an entry as the browser uses it: the address and account of the entry with
    /// the auto-fill and one-time password settings of its web settings.
    /// </summary>
    public class WebConnectionInfo : IWebConnection
    {
        private readonly Connection connection;

        public WebConnectionInfo(Connection connection)
        {
            this.connection = connection;
        }

        private WebConnection Web => connection.Web;

        public WebBrowserAuthenticationMode AuthenticationMode => Web.AuthenticationMode;

        public int AutoFillDelay => Web.AutoFillDelay;

        public bool AutoFillLogin => Web.AutoFillLogin;

        public bool AutomaticRefresh => Web.AutomaticRefresh;

        public int AutomaticRefreshTime => Web.AutomaticRefreshTime;

        public bool AutoSubmit => Web.AutoSubmit;

        public bool CanAutoFill => Web.AutoFillLogin && !string.IsNullOrEmpty(WebBrowserUrl);

        public WebCustomAutoFillHtmlItem[] CustomAutoFillHtmlItems => Web.CustomAutoFillHtmlItems;

        public int DelayedRefreshTime => Web.DelayedRefreshTime;

        public string DomainControlId => Web.DomainControlId;

        public bool EnableAutoFillDelay => Web.EnableAutoFillDelay;

        public string FormId => Web.FormId;

        public OTPCodeSize OTPCodeSize => Web.OTPCodeSize;

        public string OTPCredentialId => Web.OTPCredentialId;

        public OTPHashAlgorithm OTPHashAlgorithm => Web.OTPHashAlgorithm;

        public string OTPKey => Web.OTPKey;

        public string OTPPrivateVaultSearchString => Web.OTPPrivateVaultSearchString;

        public int OTPTimeStep => Web.OTPTimeStep;

        public string PasswordControlId => Web.PasswordControlId;

        public bool ShowFavicon => Web.ShowFavicon;

        public bool ShowToolbar => Web.ShowToolbar;

        public string SubmitControlId => Web.SubmitControlId;

        public bool SubmitWithoutUserName => string.IsNullOrEmpty(WebBrowserUserName);

        public bool UrlEncodeBasicAuthentication => Web.UrlEncodeBasicAuthentication;

        public string UserNameControlId => Web.UserNameControlId;

        public string WebBrowserDomain => connection.HostDomain;

        public string WebBrowserPassword => connection.HostPassword;

        public string WebBrowserUrl => connection.WebBrowserUrl;

        public string WebBrowserUserName => connection.HostUserName;
    }
}
