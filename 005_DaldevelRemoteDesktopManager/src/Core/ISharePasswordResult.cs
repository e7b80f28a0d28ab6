/*
 * Result of a share password prompt: cancel flag, Key, Passphrase and device-trust choice.
 */
namespace Core
{
    public interface ISharePasswordResult
    {
        bool Canceled { get; }
        string Key { get; }
        string Passphrase { get; }
        bool TrustThisDevice { get; }
    }
}
