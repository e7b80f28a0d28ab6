namespace Daldevel.RemoteDesktopManager
{
    public enum TwoFactorAuthenticationType
    {
        None,
        GoogleAuthenticator,
        Yubikey,
        Duo,
        Email,
        EmailGoogleAuth,
        Unknown,
        OneTouchApprove,
        Sms,
        AzureMFAPushNotification,
        Radius,
        VascoSoap,
        AzureMFA,
        SafeNet,
        AuthAnvil,
        Vasco,
        YubiKey = Yubikey,
        GoogleAuth = GoogleAuthenticator
    }
}
