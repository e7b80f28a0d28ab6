namespace Daldevel.RemoteDesktopManager.Managers
{
    // The application's own names for the Keeper SDK's login choices (KeeperManager converts
    // between these and the KeeperSecurity.Authentication enums).

    /// <summary>
    /// How a new device gets the data key: pushed by another Keeper device, or by an administrator.
    /// </summary>
    public enum KeeperDataKeyShareChannel
    {
        KeeperPush,
        AdminApproval
    }

    /// <summary>
    /// How a new device is approved; Email is the default.
    /// </summary>
    public enum KeeperDeviceApprovalChannel
    {
        Email,
        KeeperPush,
        TwoFactorAuth
    }

    /// <summary>
    /// How long a two-factor confirmation is remembered.
    /// </summary>
    public enum KeeperTwoFactorDuration
    {
        EveryLogin,
        Every30Days,
        Forever
    }

    /// <summary>
    /// The second factor Keeper asks for; Unknown for channels the application does not handle.
    /// </summary>
    public enum KeeperTwoFactorChannel
    {
        Unknown,
        Authenticator,
        SMS,
        Duo,
        RSAKeyFob,
        KeeperDNA,
        SecurityKey
    }
}
