namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Names the certificate a certificate security provider works with, by its thumbprint.
    /// </summary>
    public class CertificateSecurityProviderConfiguration
    {
        public string Thumbprint { get; set; }
    }
}
