using System.Security.Cryptography.X509Certificates;

namespace Daldevel.Protocols
{
    public delegate SslCertificateVerifyResponse SslCertificateVerifyEventHandler(object sender, SslCertificateVerifyCode code, X509Certificate certificate);
}
