using Daldevel.Cryptography;

namespace Daldevel.RemoteDesktopManager.Business.Helpers
{
    /// <summary>
    /// The reverse of ImportExportManager.Protect: an encrypted export read back with its master
    /// key (raw key bytes when the key text is Base64, else a password).
    /// </summary>
    public static class ImportExportHelper
    {
        /// <summary>
        /// Error, with no data, when the key does not open the content.
        /// </summary>
        public static (SaveResult Result, string Data) Unprotect(string content, string masterKey)
        {
            try
            {
                var keyBytes = masterKey.DecodeFromBase64();
                var data = keyBytes != null ? Managed.DecryptWithKeyAsUtf8String(content, keyBytes) : Managed.DecryptWithPasswordAsUtf8String(content, masterKey);
                return data == null ? (SaveResult.Error, null) : (SaveResult.Success, data);
            }
            catch (DaldevelCryptoException)
            {
                return (SaveResult.Error, null);
            }
        }
    }
}
