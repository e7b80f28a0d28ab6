namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The monitor a session opens on.
    /// </summary>
    public enum DisplayMonitor
    {
        Default,
        Best,
        FifthPrimary,
        FirstPrimary,
        FourthPrimary,
        MatchingMonitor,
        Monitor1,
        Monitor2,
        Monitor3,
        Monitor4,
        Monitor5,
        Monitor6,
        PrimaryScreen,
        SameAsMainWindow,
        SecondPrimary,
        SecondaryScreen,
        SixthPrimary,
        ThirdPrimary,
        UseOptions
    }
}
