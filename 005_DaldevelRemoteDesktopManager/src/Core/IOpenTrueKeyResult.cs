/*
 * Result of opening a TrueKey vault: cancel flag and the vault.
 */
namespace Core
{
    using PasswordManagerAccess.TrueKey;

    public interface IOpenTrueKeyResult
    {
        bool Canceled { get; }

        Vault Vault { get; }
    }
}
