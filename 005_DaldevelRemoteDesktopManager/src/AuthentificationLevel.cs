namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What an RDP session does when the server cannot be authenticated.
    /// </summary>
    public enum AuthentificationLevel
    {
        NoAuthentification,
        SSLRequired,
        ServerAuthentificationRequired,
        AuthentifyServerCertificate,
        DoNotConnect,
        None,
        AbortConnectionIfFails,
        WarningIfFails,
        Warn,
        Require,
        NotUsed,
        ConnectIfAuthUserFails,
        ConnectionWillNotConnectDieOnFail,
        AskUser,
        ConnectAndDontWarnMe = NoAuthentification,
        AlwaysConnect = NoAuthentification
    }
}
