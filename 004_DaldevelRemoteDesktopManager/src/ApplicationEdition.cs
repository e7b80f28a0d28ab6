namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The edition of the application.
    /// </summary>
    public enum ApplicationEdition
    {
        Enterprise
    }
}
