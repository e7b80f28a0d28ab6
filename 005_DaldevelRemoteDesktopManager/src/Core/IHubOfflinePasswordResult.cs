/*
 * Result of an offline password prompt: cancel flag and private key bytes.
 */
namespace Core
{
    public interface IHubOfflinePasswordResult
    {
        bool Canceled { get; }

        byte[] PrivateKeyBytes { get; }
    }
}
