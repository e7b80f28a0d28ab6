namespace Daldevel.Protocols
{
    /// <summary>
    /// The answer to an untrusted TLS certificate: Once and Continue accept it for this connection,
    /// Persistent and ContinueAndSave remember it.
    /// </summary>
    public enum SslCertificateVerifyResponse
    {
        Cancel,
        Once,
        Continue,
        Persistent,
        ContinueAndSave
    }
}
