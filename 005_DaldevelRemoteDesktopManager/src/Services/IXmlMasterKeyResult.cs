/*
 * Read-only master key result: a Canceled flag and the key.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IXmlMasterKeyResult
    {
        bool Canceled { get; }
        string MasterKey { get; }
    }
}
