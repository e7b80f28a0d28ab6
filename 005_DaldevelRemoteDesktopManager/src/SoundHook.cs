namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The sound hook values: Bring_to_this_computer, Client, Disable, Disabled, ....
    /// </summary>
    public enum SoundHook
    {
        Bring_to_this_computer,
        Client,
        Disable,
        Disabled,
        DoNotPlay,
        DoNotUseHook,
        Dont_play,
        Foreground,
        Leave_at_remote_computer,
        LeaveAtRemoteComputer,
        LeaveOnRemoteComputer,
        Local,
        LocalComputer,
        LocalSoundAndRealtimeMusic,
        LocalSoundOnly,
        None,
        Not,
        Off,
        PlayOnClientComputer,
        PlayOnLocalComputer,
        Remote,
        RemoteComputer,
        RemoteSound,
        Server,
        UseHook
    }
}
