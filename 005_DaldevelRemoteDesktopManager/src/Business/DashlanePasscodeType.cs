namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The dashlane passcode type values: Email, GoogleAuth.
    /// </summary>
    public enum DashlanePasscodeType
    {
        Email,
        GoogleAuth
    }
}
