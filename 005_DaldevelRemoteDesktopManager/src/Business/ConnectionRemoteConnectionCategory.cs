namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The kind of remote connection a session type makes, to sort the types: Rdp, Desktop, Web, ...
    /// </summary>
    public enum ConnectionRemoteConnectionCategory
    {
        Standard,
        ConsoleLike,
        Desktop,
        EncryptedTunnel,
        Ftp,
        MsTsc,
        Network,
        Rdp,
        Remote,
        Web
    }
}
