using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Encrypts the entries of a data source with a certificate of the user's (or the computer's)
    /// personal store, named by its thumbprint in the provider settings. Each entry gets its own
    /// AES key, kept with the entry encrypted by the certificate's RSA key: "key:data", both
    /// Base64.
    /// </summary>
    public class CertificateSecurityProvider : ISecurityProvider
    {
        public const string ProviderName = "Certificate";

        private X509Certificate2 certificate;

        public string Name => ProviderName;

        public string Decrypt(BaseConnectionDataSource dataSource, Guid connectionID, string data)
        {
            var parts = data.Split(new[] { ':' }, 2);
            var key = certificate.GetRSAPrivateKey().Decrypt(Convert.FromBase64String(parts[0]), RSAEncryptionPadding.OaepSHA1);
            return UnsafeAdvancedEncryptionManager.AdvancedDecrypt(parts[1], key);
        }

        public string Encrypt(BaseConnectionDataSource dataSource, Connection connection)
        {
            var key = new byte[32];
            using (var generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(key);
            }

            var encryptedKey = certificate.GetRSAPublicKey().Encrypt(key, RSAEncryptionPadding.OaepSHA1);
            return Convert.ToBase64String(encryptedKey) + ":" + UnsafeAdvancedEncryptionManager.AdvancedEncrypt(SerializationManager.SaveObjectToString(connection), key);
        }

        /// <summary>
        /// settings is the certificate's thumbprint; false when no certificate with a private key
        /// has it.
        /// </summary>
        public bool Initialize(BaseConnectionDataSource dataSource, string settings)
        {
            certificate = FindCertificate(StoreLocation.CurrentUser, settings) ?? FindCertificate(StoreLocation.LocalMachine, settings);
            return certificate != null;
        }

        public bool Initialize(BaseConnectionDataSource dataSource, SecurityProviderConfigurationResult configurationResult)
        {
            return configurationResult.Success && Initialize(dataSource, configurationResult.Configuration);
        }

        private static X509Certificate2 FindCertificate(StoreLocation location, string thumbprint)
        {
            if (string.IsNullOrEmpty(thumbprint))
            {
                return null;
            }

            var store = new X509Store(StoreName.My, location);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Cast<X509Certificate2>().FirstOrDefault(c => c.HasPrivateKey);
            }
            finally
            {
                store.Close();
            }
        }
    }
}
