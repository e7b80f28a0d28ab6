namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the program checks for updates.
    /// </summary>
    public enum AutoUpdateType
    {
        AutomaticInstallScheduledAndCheck,
        Beta,
        Check,
        CheckOnly
    }
}
