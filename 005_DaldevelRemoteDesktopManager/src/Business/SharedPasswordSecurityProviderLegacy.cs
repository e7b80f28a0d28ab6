using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The earlier shared passphrase provider: entries are encrypted with the prepared passphrase
    /// (its MD5), and the settings keep a hash of it as a stamp. This computer keeps the raw
    /// passphrase in a passphrase file of the data source, encrypted.
    /// </summary>
    public class SharedPasswordSecurityProviderLegacy : ISecurityProvider
    {
        public const string ProviderName = "SharedPasswordLegacy";

        private const string PassphraseFileName = "SharedPassphraseLegacy.key";

        private string preparedPassphrase;

        public string Name => ProviderName;

        public static string PreparePassphrase(string passphrase)
        {
            return UnsafeEncryptionManager.CalculateMD5(passphrase);
        }

        public static void SaveKeyData(IConnectionDataSource dataSource, string passphrase)
        {
            var fileName = GetPassphraseFileName(dataSource);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            UnsafeEncryptionManager.SaveObjectToEncryptedFile(fileName, passphrase);
        }

        public static bool Validate(string passphraseStamp, string preparedPassphrase)
        {
            return passphraseStamp == UnsafeEncryptionManager.CreateHash(preparedPassphrase);
        }

        public string Decrypt(BaseConnectionDataSource dataSource, Guid connectionID, string data)
        {
            return UnsafeEncryptionManager.Deobfuscate(data, preparedPassphrase);
        }

        public string Encrypt(BaseConnectionDataSource dataSource, Connection connection)
        {
            return UnsafeEncryptionManager.Obfuscate(SerializationManager.SaveObjectToString(connection), preparedPassphrase);
        }

        public bool Initialize(BaseConnectionDataSource dataSource, string settings)
        {
            var configuration = SerializationManager.LoadObjectFromString<SharedPasswordSecurityProviderConfigurationLegacy>(settings, true);
            var passphrase = UnsafeEncryptionManager.LoadObjectFromEncryptedFile<string>(GetPassphraseFileName(dataSource), false);
            if (configuration == null || passphrase == null || !Validate(configuration.PassphraseStamp, PreparePassphrase(passphrase)))
            {
                return false;
            }

            preparedPassphrase = PreparePassphrase(passphrase);
            return true;
        }

        public bool Initialize(BaseConnectionDataSource dataSource, SecurityProviderConfigurationResult configurationResult)
        {
            return Initialize(dataSource, configurationResult.Configuration);
        }

        private static string GetPassphraseFileName(IConnectionDataSource dataSource)
        {
            return Path.Combine(FileManager.GetDataSourceDirectory((BaseConnectionDataSource)dataSource), PassphraseFileName);
        }
    }
}
