namespace Daldevel.Protocols
{
    /// <summary>
    /// Why a server's TLS certificate could not be trusted.
    /// </summary>
    public enum SslCertificateVerifyCode
    {
        NameMismatch,
        ChainError,
        NotAvailable
    }
}
