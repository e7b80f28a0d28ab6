using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Licence keys. This program holds no key validator and makes no key: every serial is
    /// invalid and none is a trial, and generating a key is refused.
    /// </summary>
    public class License
    {
        public string ProductName { get; private set; }

        public string Serial { get; private set; }

        /// <summary>
        /// A licence that cannot be validated counts as expired.
        /// </summary>
        public bool IsExpired => true;

        /// <summary>
        /// Null: no serial is validated here, so none makes a licence.
        /// </summary>
        public static License Create(string serial)
        {
            return null;
        }

        public static License GenerateKey(string name, string productName, string productVersion, DateTime date, int quantity)
        {
            throw new InvalidOperationException(Properties.MsgResources.LicenseNotSupportedOrNotValid);
        }

        public static bool IsInvalid(string serial)
        {
            return true;
        }

        public static bool IsTrial(string serial, string productName, string productVersion)
        {
            return false;
        }
    }
}
