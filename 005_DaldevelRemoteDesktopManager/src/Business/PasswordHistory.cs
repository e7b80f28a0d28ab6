using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A former password of an entry, with who changed it and when.
    /// </summary>
    [Serializable]
    public class PasswordHistory
    {
        public bool IsRevealed { get; set; }

        /// <summary>
        /// The entry (or entry version) the password belonged to.
        /// </summary>
        public string ItemID { get; set; }

        public string LoggedModifiedBy { get; set; }

        public string ModifiedBy { get; set; }

        /// <summary>
        /// Read from ModifiedDateTimeString; MinValue when that is empty or not a date.
        /// </summary>
        [XmlIgnore]
        public DateTime ModifiedDateTime
        {
            get
            {
                return DateTime.TryParse(ModifiedDateTimeString, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value) ? value : DateTime.MinValue;
            }
            set
            {
                ModifiedDateTimeString = value.ToString("s", CultureInfo.InvariantCulture);
            }
        }

        public string ModifiedDateTimeString { get; set; }

        public string Password { get; set; }
    }
}
