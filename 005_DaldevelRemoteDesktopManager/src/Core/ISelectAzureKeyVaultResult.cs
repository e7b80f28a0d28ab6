/*
 * Result of choosing a Key Vault secret: cancel flag, the client used and the selected item.
 */
namespace Core
{
    using Microsoft.Azure.KeyVault;
    using Microsoft.Azure.KeyVault.Models;

    public interface ISelectAzureKeyVaultResult
    {
        bool Canceled { get; set; }

        KeyVaultClient Client { get; set; }

        SecretItem SelectedItem { get; set; }
    }
}
