namespace Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer
{
    public enum SecretServerResult
    {
        Unknown,
        ServerSettingsError,
        Unauthorized,
        InvalidResponseError,
        Succeeded,
        TwoFactorValidationRequired,
        InvalidGoogleAuthenticatorPinCode,
        TwoFactorRequired,
        Success,
        InvalidTwoFactorCode,
        AccessDenied,
        LoginFailed,
        InvalidURL,
        Error,
        OATHCodeFailed,
        OATHCodeNeeded
    }
}
