namespace Daldevel.RemoteDesktopManager.Business.SecurityProviders
{
    /// <summary>
    /// Who a password server instance mails the two-factor reset requests to.
    /// </summary>
    public enum SendEmailResetTwoFactorToType
    {
        Default = 0
    }
}
