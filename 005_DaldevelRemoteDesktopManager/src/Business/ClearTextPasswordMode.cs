namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The clear text password mode values: DoNotSave, SaveAllPasswords, SaveCurrentConnectionPassword, Disabled.
    /// </summary>
    public enum ClearTextPasswordMode
    {
        DoNotSave,
        SaveAllPasswords,
        SaveCurrentConnectionPassword,
        Disabled
    }
}
