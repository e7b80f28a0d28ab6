/*
 * Backup contract with read-only support and expiry flags and an argument-free BeginBatch and
 * EndBatch pair.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IBackupService: IService
    {
        bool IsSupported { get; }
        bool IsExpired { get; }
        void BeginBatch();
        void EndBatch();
    }
}
