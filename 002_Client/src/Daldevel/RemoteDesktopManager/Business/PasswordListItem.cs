using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One account of a password list credential entry. A new item gets its own ID, which is what
    /// an entry or a credential override keeps to point at it.
    /// </summary>
    public class PasswordListItem
    {
        public PasswordListItem()
        {
            this.Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }

        public string Host { get; set; }

        public string User { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The security roles that see this item; null or empty means everyone.
        /// </summary>
        public string[] Roles { get; set; }

        public string Description { get; set; }

        public bool Expire { get; set; }

        public DateTime ExpirationDateTime { get; set; }

        /// <summary>
        /// Empty when the item does not expire.
        /// </summary>
        public string ExpirationDateTimeString => this.Expire ? this.ExpirationDateTime.ToString() : string.Empty;

        public int SortPriority { get; set; }
    }
}
