using System;
using System.IO;
using System.Security;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Encrypts the entries of a data source with a passphrase shared by its users. The prepared
    /// passphrase (the Base64 of its SHA-256) is the AES key; this computer keeps it in a
    /// passphrase file of the data source, encrypted, so it is asked for once.
    /// </summary>
    public class SharedPasswordSecurityProvider : ISecurityProvider
    {
        public const string ProviderName = "SharedPassword";

        private const string PassphraseFileName = "SharedPassphrase.key";

        public string Name => ProviderName;

        /// <summary>
        /// The prepared passphrase.
        /// </summary>
        public SecureString Passphrase { get; set; }

        public static string PreparePassphrase(string passphrase)
        {
            return Convert.ToBase64String(UnsafeAdvancedEncryptionManager.DerivePasswordWithoutSalt(passphrase));
        }

        /// <summary>
        /// Keeps the prepared passphrase for the data source on this computer, and gives it to the
        /// data source's provider.
        /// </summary>
        public static void SaveKeyData(IConnectionDataSource dataSource, string preparedPassphrase)
        {
            var fileName = GetPassphraseFileName(dataSource);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            UnsafeEncryptionManager.SaveObjectToEncryptedFile(fileName, preparedPassphrase);

            var provider = (dataSource.Engine as ConnectionEngine)?.SecurityProvider as SharedPasswordSecurityProvider;
            if (provider != null)
            {
                provider.Passphrase = preparedPassphrase.ToSecureString();
            }
        }

        public string Decrypt(BaseConnectionDataSource dataSource, Guid connectionID, string data)
        {
            return UnsafeAdvancedEncryptionManager.AdvancedDecrypt(data, GetKey());
        }

        public string Encrypt(BaseConnectionDataSource dataSource, Connection connection)
        {
            return UnsafeAdvancedEncryptionManager.AdvancedEncrypt(SerializationManager.SaveObjectToString(connection), GetKey());
        }

        /// <summary>
        /// The passphrase comes from the provider itself, from the engine (private vault) or from
        /// the passphrase file; false when none is known or it does not match the settings.
        /// </summary>
        public bool Initialize(BaseConnectionDataSource dataSource, string settings)
        {
            var configuration = SerializationManager.LoadObjectFromString<SharedPasswordSecurityProviderConfiguration>(settings, true);
            if (configuration == null)
            {
                return false;
            }

            if (Passphrase == null)
            {
                Passphrase = dataSource.Engine?.GetPassphrase(this) ?? LoadKeyData(dataSource);
            }

            return Passphrase != null && Validate(configuration, Passphrase);
        }

        public bool Initialize(BaseConnectionDataSource dataSource, SecurityProviderConfigurationResult configurationResult)
        {
            return Initialize(dataSource, configurationResult.Configuration);
        }

        public bool Validate(SharedPasswordSecurityProviderConfiguration configuration, SecureString preparedPassphrase)
        {
            return configuration.Check == configuration.ComputeCheck(preparedPassphrase.FromSecureString());
        }

        private static string GetPassphraseFileName(IConnectionDataSource dataSource)
        {
            return Path.Combine(FileManager.GetDataSourceDirectory((BaseConnectionDataSource)dataSource), PassphraseFileName);
        }

        private static SecureString LoadKeyData(IConnectionDataSource dataSource)
        {
            return UnsafeEncryptionManager.LoadObjectFromEncryptedFile<string>(GetPassphraseFileName(dataSource), false)?.ToSecureString();
        }

        private byte[] GetKey()
        {
            return Convert.FromBase64String(Passphrase.FromSecureString());
        }
    }
}
