namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How a server writes dates: as the client's culture does, or with its own format.
    /// </summary>
    public enum DateTimeFormatMode
    {
        Default,
        Custom
    }
}
