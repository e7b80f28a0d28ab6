namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whether LastPass trusts this device after two-factor sign-in.
    /// </summary>
    public enum LastPassTwoFactorAuthenticationTrustMode
    {
        None,
        Ignore,
        Never
    }
}
