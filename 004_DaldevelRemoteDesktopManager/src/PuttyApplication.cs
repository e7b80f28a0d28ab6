namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The PuTTY application.
    /// </summary>
    public enum PuttyApplication
    {
        LinkerKiTTY
    }
}
