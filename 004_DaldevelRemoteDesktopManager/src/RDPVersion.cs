namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The RDP client version.
    /// </summary>
    public enum RDPVersion
    {
        LastVersion
    }
}
