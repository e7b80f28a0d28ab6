namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    public enum ServerLoginResult
    {
        Error,
        Success,
        UserTwoFactorProviderForbiddenMail,
        UserTwoFactorProviderForbiddenSms,
        OfflineSettingsChanged,
        InvalidUserNameOrPassword,
        NeedUserTwoFactorConfiguration,
        NeedUserTwoFactorValidation,
        NeedUserTwoFactorConfigurationSuccess,
        UnableToReachDPSServer,
        CriticalLicenseExpired,
        ExpiredSubscription,
        InvalidSubscriptionForDPS,
        AccountDisabled,
        UserNotApproved,
        UserLockedOut,
        UserTwoFactorForbidden,
        DataSourceError,
        Failed,
        NeedToChangePassword,
        Need2FA,

        // Another name for the same value.
        Succeed = Success
    }
}
