/*
 * Read-only export choices: Canceled, the target file name, whether credentials are included, and
 * a master key string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IExportModeResult
    {
        bool Canceled { get; }
        string FileName { get; }
        bool IncludeCredentials { get; }
        string MasterKey { get; }
    }
}
