using System;
using System.IO;
using System.Linq;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Backs up the entries of the current data source through the descriptor its backup
    /// settings name (none, a file, an HTML export, a folder, or the online backup), and restores
    /// online backups. Changes made inside a batch are backed up once, when the batch ends.
    /// </summary>
    public static class BackupManager
    {
        // Before the descriptors: static initializers run in this order.
        public static NoBackupDescriptor NoBackupDescriptor { get; } = new NoBackupDescriptor();

        public static OnlineBackupDescriptor OnlineBackupDescriptor { get; } = new OnlineBackupDescriptor();

        private static readonly BackupDescriptor[] descriptors =
        {
            NoBackupDescriptor,
            new FileExportBackupDescriptor(),
            new HtmlExportBackupDescriptor(),
            OnlineBackupDescriptor,
            new FolderBackupDescriptor(BackupConnectionType.Default),
            new FolderBackupDescriptor(BackupConnectionType.PersonalFolder),
            new FolderBackupDescriptor(BackupConnectionType.TemporaryFolder)
        };

        private static int batchCount;

        private static bool hasPendingBackup;

        public static string DestinationName => Current.DestinationName;

        public static bool IsConfigured => Current.IsConfigured;

        public static bool IsExpired => OnlineBackupDescriptor.IsExpired;

        public static bool IsInBatch => batchCount > 0;

        public static bool IsSupported => Current.IsSupported;

        /// <summary>
        /// The descriptor of the current data source's backup type.
        /// </summary>
        private static BackupDescriptor Current => Find(ConnectionManager.DataSource?.BackupConnectionType ?? BackupConnectionType.None) ?? NoBackupDescriptor;

        /// <summary>
        /// A backup asked for inside a batch waits for its end.
        /// </summary>
        public static void Backup(BaseConnectionDataSource dataSource, Connection[] connections, int entryCount)
        {
            if (IsInBatch)
            {
                hasPendingBackup = true;
                return;
            }

            DoBackup(dataSource, connections, entryCount, false);
        }

        public static bool BackupForce(BaseConnectionDataSource dataSource, Connection[] connections, int entryCount)
        {
            return DoBackup(dataSource, connections, entryCount, true);
        }

        public static void BeginBatch()
        {
            batchCount++;
        }

        /// <summary>
        /// Extra calls are clamped at zero; the last one runs the backup that waited.
        /// </summary>
        public static void EndBatch()
        {
            batchCount = Math.Max(0, batchCount - 1);
            if (!IsInBatch)
            {
                ForcePendingBackup();
            }
        }

        public static BackupDescriptor Find(BackupConnectionType backupConnectionType)
        {
            return descriptors.FirstOrDefault(descriptor => descriptor.BackupConnectionType == backupConnectionType);
        }

        /// <summary>
        /// Runs the backup that waited for a batch (on closing too).
        /// </summary>
        public static void ForcePendingBackup()
        {
            if (!hasPendingBackup)
            {
                return;
            }

            hasPendingBackup = false;
            ConnectionManager.DoBackup(EngineCurrencyManager.DataSourceEngine);
        }

        /// <summary>
        /// The online backup of the given ID goes to the current data source: its root takes the
        /// place of the current root (whose ID it keeps, one root a data source) and its entries
        /// are added.
        /// </summary>
        public static void Restore(string historyId)
        {
            var connections = OnlineBackupDescriptor.Restore(historyId);
            if (connections != null)
            {
                var root = connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Root);
                if (root != null)
                {
                    root.ID = RootConnectionManager.RootConnection.ID;
                    EngineCurrencyManager.DataSourceEngine.SaveRoot(root);
                }

                ConnectionManager.AddConnections(ConnectionManager.DataSource, connections.Where(c => c != root).ToList());
                ConnectionManager.RefreshConnections();
            }
        }

        /// <summary>
        /// The entries of the backup go to a new local data source of that name.
        /// </summary>
        public static void RestoreToNewDatasource(string destinationName, string historyId, string name)
        {
            var connections = OnlineBackupDescriptor.Restore(historyId, destinationName);
            if (connections == null)
            {
                return;
            }

            var dataSource = new SQLiteConnectionDataSource
            {
                Database = Path.Combine(FileManager.LocalApplicationDirectory, name + ".db"),
                Name = name
            };
            dataSource.Initialize();
            OptionManager.Options.DataSourceList.Add(dataSource);
            OptionManager.SaveOptions();
            ConnectionManager.AddConnections(dataSource, connections.ToList());
            UIManager.FrmMain.RefreshDataSources();
        }

        /// <summary>
        /// The entries of the backup, with their credentials, to a .rdm file protected by the
        /// master key; false when the backup gives nothing or no file is chosen.
        /// </summary>
        public static bool RestoreToSecureRdmFile(string destinationName, string historyId, SecureString masterKey)
        {
            var connections = OnlineBackupDescriptor.Restore(historyId, destinationName);
            if (connections == null)
            {
                return false;
            }

            var saved = false;
            UIManager.ShowSavePanel(new[] { "rdm" }, destinationName + FileExportBackupDescriptor.BackupExtension, fileName =>
            {
                ImportExportManager.ExportToRDMFile(fileName, connections, true, false, false, masterKey);
                saved = true;
            });

            return saved;
        }

        private static bool DoBackup(BaseConnectionDataSource dataSource, Connection[] connections, int entryCount, bool manualBackup)
        {
            var descriptor = Find(dataSource?.BackupConnectionType ?? BackupConnectionType.None);
            if (descriptor == null || connections == null || !descriptor.EnsureReady())
            {
                return false;
            }

            try
            {
                var xml = ImportExportManager.ExportToRDMString(connections, true, false, false);
                return descriptor.Backup(dataSource, xml, entryCount, connections.Length, manualBackup);
            }
            catch (Exception exception)
            {
                LogManager.LogError(exception);
                return false;
            }
        }

        /// <summary>
        /// A backup file, named after the data source, in the user's documents folder (Default,
        /// PersonalFolder) or the temporary folder.
        /// </summary>
        private class FolderBackupDescriptor : BackupDescriptor
        {
            public FolderBackupDescriptor(BackupConnectionType backupConnectionType) : base(backupConnectionType)
            {
                Name = LocalizationManager.GetEnumText(backupConnectionType);
            }

            public override string DestinationName => Path.Combine(Folder, StringUtils.NullToEmpty(ConnectionManager.DataSource?.Name) + FileExportBackupDescriptor.BackupExtension);

            public override bool IsConfigured => true;

            private string Folder => BackupConnectionType == BackupConnectionType.TemporaryFolder
                ? Path.GetTempPath()
                : Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            public override bool Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup)
            {
                File.WriteAllText(Path.Combine(Folder, StringUtils.NullToEmpty(dataSource.Name) + FileExportBackupDescriptor.BackupExtension), connections);
                return true;
            }
        }
    }
}
