namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The secret server credential mode values: DesktopButton, OverridePassword, PrivateKey, PrivateKeyOptional, ....
    /// </summary>
    public enum SecretServerCredentialMode
    {
        DesktopButton,
        OverridePassword,
        PrivateKey,
        PrivateKeyOptional,
        UsernameAndPassword,
        WindowsAuthentication
    }
}
