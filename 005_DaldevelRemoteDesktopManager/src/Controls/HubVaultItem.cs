/*
 * Wraps a hub Vault so that the vault's name is its display text.
 */
using Daldevel.Hub.Clients;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Controls
{
    [DesignTimeVisible(false)]
    public class HubVaultItem
    {
        public Vault HubVault { get; set; }
        /// <summary>
        /// Returns an empty string rather than failing when no vault is set.
        /// </summary>
        public override string ToString()
        {
            if (HubVault is null)
            {
                return string.Empty;
            }

            return HubVault.Name;
        }
    }
}
