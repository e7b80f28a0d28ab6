using System;
using System.Security.Cryptography;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What a data source keeps to recognize its shared passphrase: a salt and a check derived
    /// from the prepared passphrase, never the passphrase itself.
    /// </summary>
    public class SharedPasswordSecurityProviderConfiguration
    {
        private const int Iterations = 10000;

        public SharedPasswordSecurityProviderConfiguration()
        {
        }

        public SharedPasswordSecurityProviderConfiguration(string passphrase)
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            Salt = Convert.ToBase64String(salt);
            Check = ComputeCheck(SharedPasswordSecurityProvider.PreparePassphrase(passphrase));
        }

        public string Check { get; set; }

        public string Salt { get; set; }

        /// <summary>
        /// The check of a prepared passphrase with this configuration's salt.
        /// </summary>
        public string ComputeCheck(string preparedPassphrase)
        {
            using (var derive = new Rfc2898DeriveBytes(preparedPassphrase, Convert.FromBase64String(Salt), Iterations))
            {
                return Convert.ToBase64String(derive.GetBytes(32));
            }
        }
    }
}
