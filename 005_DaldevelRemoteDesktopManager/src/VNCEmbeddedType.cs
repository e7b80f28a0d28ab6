namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The viewer an embedded VNC session runs in.
    /// </summary>
    public enum VNCEmbeddedType
    {
        VNC,
        RemoteDesktopViewer
    }
}
