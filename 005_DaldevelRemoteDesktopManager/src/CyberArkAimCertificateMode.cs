namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How the CyberArk AIM client certificate is chosen: picked by hand, or by its thumbprint.
    /// </summary>
    public enum CyberArkAimCertificateMode
    {
        Manual,
        Thumbprint
    }
}
