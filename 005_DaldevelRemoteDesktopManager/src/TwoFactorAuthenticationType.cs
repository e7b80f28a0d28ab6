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
        YubiKey,
        GoogleAuth,
        OneTouchApprove,
        Sms,
        AzureMFAPushNotification,
        Radius,
        VascoSoap,
        AzureMFA,
        SafeNet,
        AuthAnvil,
        Vasco
    }
}
