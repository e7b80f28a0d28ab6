namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The answer of a Duo pre-authentication: go on with a second factor (Auth), let the user in
    /// without one (Allow), refuse (Deny), or the user must enroll first (Enroll).
    /// </summary>
    public enum DuoPreAuthResult
    {
        Auth,
        Allow,
        Deny,
        Enroll
    }
}
