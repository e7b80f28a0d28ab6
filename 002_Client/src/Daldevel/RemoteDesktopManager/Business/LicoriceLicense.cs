namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Licence serials of the subscription format. As with License, this program holds no
    /// validator for them: no serial makes a licence.
    /// </summary>
    public class LicoriceLicense : License
    {
        /// <summary>
        /// Null: the serial cannot be validated here.
        /// </summary>
        public static LicoriceLicense Create(string serial)
        {
            return null;
        }

        /// <summary>
        /// A licence that cannot be validated counts as expired.
        /// </summary>
        public bool IsExpired()
        {
            return true;
        }

        public bool IsExpiringSoon()
        {
            return false;
        }
    }
}
