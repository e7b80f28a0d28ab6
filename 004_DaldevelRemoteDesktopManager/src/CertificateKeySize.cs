namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The key size of a generated certificate.
    /// </summary>
    public enum CertificateKeySize
    {
        K1024,
        K16384,
        K2048,
        K384,
        K4096,
        K512,
        K8192,
        Keysize2048
    }
}
