namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The web side of an entry (web browser session, web data entry, ...): its address and
    /// credentials, how the embedded browser fills and submits the login form, refreshes, and
    /// the one-time password that goes with it. Given by Connection.AsWebConnection().
    /// </summary>
    public interface IWebConnection
    {
        WebBrowserAuthenticationMode AuthenticationMode { get; }

        int AutoFillDelay { get; }

        bool AutoFillLogin { get; }

        bool AutomaticRefresh { get; }

        /// <summary>
        /// Minutes between refreshes.
        /// </summary>
        int AutomaticRefreshTime { get; }

        bool AutoSubmit { get; }

        bool CanAutoFill { get; }

        WebCustomAutoFillHtmlItem[] CustomAutoFillHtmlItems { get; }

        /// <summary>
        /// Seconds before the one delayed refresh; 0 for none.
        /// </summary>
        int DelayedRefreshTime { get; }

        string DomainControlId { get; }

        bool EnableAutoFillDelay { get; }

        string FormId { get; }

        OTPCodeSize OTPCodeSize { get; }

        string OTPCredentialId { get; }

        OTPHashAlgorithm OTPHashAlgorithm { get; }

        string OTPKey { get; }

        string OTPPrivateVaultSearchString { get; }

        int OTPTimeStep { get; }

        string PasswordControlId { get; }

        bool ShowFavicon { get; }

        bool ShowToolbar { get; }

        string SubmitControlId { get; }

        bool SubmitWithoutUserName { get; }

        bool UrlEncodeBasicAuthentication { get; }

        string UserNameControlId { get; }

        string WebBrowserDomain { get; }

        string WebBrowserPassword { get; }

        string WebBrowserUrl { get; }

        string WebBrowserUserName { get; }
    }
}
