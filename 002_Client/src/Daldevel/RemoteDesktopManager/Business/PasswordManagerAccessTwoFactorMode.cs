namespace Daldevel.RemoteDesktopManager.Business
{
    public enum PasswordManagerAccessTwoFactorMode
    {
        Duo,
        GoogleAuthenticator,
        MicrosoftAuthenticator,
        Email,
        LastPass,
        YubiKey,
        Yubikey = YubiKey,
        GoogleAuth = GoogleAuthenticator,
        DuoSecurity = Duo
    }
}
