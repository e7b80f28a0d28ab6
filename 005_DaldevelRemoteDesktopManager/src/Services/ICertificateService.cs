/*
 * Uses X509Certificate2 to find a certificate from a provider configuration, to validate that
 * configuration as a bool, and to decrypt a byte array with a given certificate.
 */
using Daldevel.RemoteDesktopManager.Business;
using System.Security.Cryptography.X509Certificates;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ICertificateService : IService
    {
        byte[] DecryptData(byte[] data, X509Certificate2 certificate);
        X509Certificate2 FindCertificate(CertificateSecurityProviderConfiguration configuration);
        bool IsValidateCertificate(CertificateSecurityProviderConfiguration configuration);
    }
}
