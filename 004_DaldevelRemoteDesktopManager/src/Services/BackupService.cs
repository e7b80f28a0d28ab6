using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Backup service. It forwards every call to the static BackupManager.
    /// </summary>
    public class BackupService : IBackupService
    {
        public bool IsExpired => BackupManager.IsExpired;

        public bool IsSupported => BackupManager.IsSupported;

        public string ServiceName => "BackupService";

        public void BeginBatch()
        {
            BackupManager.BeginBatch();
        }

        public void EndBatch()
        {
            BackupManager.EndBatch();
        }
    }
}
