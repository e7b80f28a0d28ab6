namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the KeePass entry list prompt shows.
    /// </summary>
    public enum KeePassListPromptBehavior
    {
        Topmost
    }
}
