using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Whether a vault protected by its own password is unlocked in this session, and with which
    /// password hash it was last unlocked.
    /// </summary>
    public class RepositorySecurity
    {
        public RepositorySecurity(Guid id, bool locked, byte[] lastConfirmedPasswordHash)
        {
            ID = id;
            Locked = locked;
            LastConfirmedPasswordHash = lastConfirmedPasswordHash ?? new byte[0];
        }

        /// <summary>
        /// Set to ask for the password on the next access even when the vault is unlocked.
        /// </summary>
        public bool ForcePrompt { get; set; }

        public Guid ID { get; }

        public byte[] LastConfirmedPasswordHash { get; set; }

        public bool Locked { get; set; }
    }
}
