namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The putty protocol type values: Raw, SSH, Telnet.
    /// </summary>
    public enum PuttyProtocolType
    {
        Raw,
        SSH,
        Telnet
    }
}
