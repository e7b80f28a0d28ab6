namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What saving an entry changed.
    /// </summary>
    public enum SaveConnectionLogResult
    {
        None,
        Added,
        Edited,
        EditedAndPasswordChanged,
        NoChanges,
        PasswordChanged,
        Saved
    }
}
