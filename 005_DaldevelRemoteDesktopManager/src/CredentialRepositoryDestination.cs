namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The credential repository destination values: AuthenticationVariable, Connection, ConnectionPrivateKey, ConnectionString, ....
    /// </summary>
    public enum CredentialRepositoryDestination
    {
        AuthenticationVariable,
        Connection,
        ConnectionPrivateKey,
        ConnectionString,
        CurrentDataSource,
        DataEntry,
        DataEntrySendKeyPattern,
        Default,
        GatewayOrInsight,
        GlobalConfiguration,
        Host,
        IndependentSendKeyApplication,
        Inherit,
        Local,
        No,
        None,
        Putty,
        PuttyProxy,
        RDPGateway,
        Resolver,
        SendKeys,
        StandardCredential,
        Temporary,
        TerminalProxy,
        Tool,
        Tools,
        Vpn,
        Current = Connection,
        Self = Connection,
        VPN = Vpn
    }
}
