namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Which remote display a VNC or ARD session shows, and whether the user is asked.
    /// </summary>
    public enum VNCSelectDisplayMode
    {
        Default,
        None,
        UseDefault,
        UseIndex,
        Select,
        Prompt,
        QueryAlways,
        AlwaysOnTop,
        FullDistort,
        ARDDisplay_ID
    }
}
