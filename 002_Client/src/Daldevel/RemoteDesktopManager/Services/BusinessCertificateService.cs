/*
 * Exposes certificate operations through IBusinessCertificateService. Each of its three methods
 * passes its arguments unchanged to the matching CertificateService method and returns that
 * result. This class holds no state, and none of the calls depends on another being made first.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class BusinessCertificateService : IBusinessCertificateService
    {
        public Byte[] DecryptData(Byte[] data, X509Certificate2 certificate)
        {
            return CertificateService.DecryptData(data, certificate);
        }

        public X509Certificate2 FindCertificate(CertificateSecurityProviderConfiguration configuration)
        {
            return CertificateService.FindCertificate(configuration);
        }

        public Boolean IsValidateCertificate(CertificateSecurityProviderConfiguration configuration)
        {
            return CertificateService.IsValidateCertificate(configuration);
        }
    }
}
