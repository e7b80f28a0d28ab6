namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where Windows key combinations go in a remote desktop session: to the local computer, to
    /// the remote computer, or to the remote computer only in full screen. The importers name the
    /// same three choices as the programs they read from name them.
    /// </summary>
    public enum KeyboardHook
    {
        Local = 0,
        Remote = 1,
        Foreground = 2,

        LocalComputer = Local,
        LocalHost = Local,
        LocalMachine = Local,
        OnLocalComputer = Local,
        OnTheClient = Local,

        Always = Remote,
        OnRemote = Remote,
        OnRemoteComputer = Remote,
        OnTheServer = Remote,
        RemoteComputer = Remote,
        RemoteSession = Remote,

        FullScreenMode = Foreground,
        InFullScreenMode = Foreground,
        OnRemoteComputerFullScreenMode = Foreground,
        OnTheServerReversed = Foreground,
        RemoteFullscreenMode = Foreground,
        UseOnlyInFullScreen = Foreground
    }
}
