namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// How the close of a session is detected and logged.
    /// </summary>
    public enum ConnectionLogCloseMode
    {
        None,
        CaptureSimple,
        ConnectionRdcmanForceClose,
        Disabled,
        Full,
        IgnoreSessionClosed,
        LogCloseAfterWaitExit,
        LogOnEmbeddedDisplayConnectionFailure,
        No,
        OnFocusedApplication,
        OnlyExtension,
        Yes
    }
}
