namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the check of a password against the list of breached passwords gave.
    /// </summary>
    public enum PasswordPwnedResult
    {
        NotPwned,
        Pwned,
        Error,
        TimedOut
    }
}
