namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Whose settings override an entry's: the user's, the local ones or both.
    /// </summary>
    public enum ConnectionSettingOverrideMode
    {
        None,
        User,
        Local,
        Both
    }
}
