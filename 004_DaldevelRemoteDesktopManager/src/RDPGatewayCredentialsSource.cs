namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The credentials given to an RD gateway.
    /// </summary>
    public enum RDPGatewayCredentialsSource
    {
        AccessToken,
        Auto,
        Basic,
        NTLM,
        Smartcard,
        Token,
        UsernameAndPassword,

        // Other names for the same values.
        SmartCard = Smartcard
    }
}
