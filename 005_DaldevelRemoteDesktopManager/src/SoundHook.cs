namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The sound hook values: DoNotPlay (an entry's default), Foreground, Local, ....
    /// </summary>
    public enum SoundHook
    {
        DoNotPlay,
        Foreground,
        Local,
        DoNotUseHook,
        Leave_at_remote_computer,
        LeaveAtRemoteComputer,
        LeaveOnRemoteComputer,
        LocalSoundAndRealtimeMusic,
        LocalSoundOnly,
        None,
        Remote,
        RemoteComputer,
        RemoteSound,
        Server,
        UseHook,
        // Other names for playing the sound on this computer and for not playing it.
        Bring_to_this_computer = Local,
        Client = Local,
        LocalComputer = Local,
        PlayOnClientComputer = Local,
        PlayOnLocalComputer = Local,
        Disable = DoNotPlay,
        Disabled = DoNotPlay,
        Dont_play = DoNotPlay,
        Not = DoNotPlay,
        Off = DoNotPlay
    }
}
