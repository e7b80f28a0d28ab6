/*
 * Implements IJsonConfigurationLoader by keeping the configuration JSON as password-encrypted text
 * in OptionExtension.KeeperJsonConfiguration. Loading decrypts it and storing encrypts it, both
 * through Managed with the same constant key and the same 10000 argument. A value stored here must
 * be read back with matching key and argument.
 */
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Managers;
using static Daldevel.RemoteDesktopManager.Managers.OptionManager;
using KeeperSecurity.Configuration;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class KeeperJsonConfigurationLoader : IJsonConfigurationLoader
    {
        private const string ENCRYPTION_KEY = "ENCRYPTION_KEY_PLACEHOLDER";

        public byte[] LoadJson()
        {
            try
            {
                // Any failure is logged at debug level and turns into an empty byte array rather
                // than an exception.
                return Managed.DecryptWithPassword(OptionExtension.KeeperJsonConfiguration, ENCRYPTION_KEY, 10000);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }

            return new byte[0];
        }

        public void StoreJson(byte[] json)
        {
            try
            {
                // If encryption throws, the assignment never happens, so the stored setting keeps
                // its previous value.
                OptionExtension.KeeperJsonConfiguration = Managed.EncryptWithPasswordAsBase64String(json, ENCRYPTION_KEY, 10000);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }
    }
}
