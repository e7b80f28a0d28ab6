namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How an RDP session fits its desktop into the window, with the names the importers map to.
    /// </summary>
    public enum RDPScreenSizingMode
    {
        Default,
        Inherit,
        Resize,
        ResizeMonitors,
        Custom,
        Fullscreen,
        SmartSizing,
        SmartSizingNonProportional,
        Unlimited,
        NewSchoolLockBestArea,
        StretchWithAspectRatio,
        Stretch,
        AutoFit,
        ActualSize,
        UpdateOnNewConnection,
        FitToConnectionWindow,
        Dynamic,
        FullScreen = Fullscreen,
        SmartSize = SmartSizing,
        Smart = SmartSizing
    }
}
