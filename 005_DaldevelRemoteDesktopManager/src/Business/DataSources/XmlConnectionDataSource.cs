/*
 * Keeps a connection list in a single file on disk. Connections are read from XML, or through
 * importers for the .rts, .rtsx and .rtsz extensions, which also makes the source read-only. Every
 * change reloads the whole file, edits the list in memory and rewrites the whole file, unless a
 * batch is open. During a batch, edits go to BatchConnections and are written once when the
 * outermost batch ends. The size and write time recorded at load time let HasSessionChanged detect
 * outside edits. When AutoRefresh is on, a FileSystemWatcher asks the main form to refresh. The
 * watcher is paused during the class's own writes.
 */
using Core.Graphics;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Business.Importers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable()]
    public class XmlConnectionDataSource : BaseXmlConnectionDataSource
    {
        /// <summary>
        /// One watcher per instance. StartWatch configures it on first load, and the Changed
        /// handler disables it once this instance is no longer the active data source.
        /// </summary>
        private readonly FileSystemWatcher fileSystemWatcher = FileService.CreateFileSystemWatcher();
        /// <summary>
        /// Cached result of FileManager.GetFullPath. fullFileNameSource holds the FileName it was
        /// computed from, so a rename makes FullFileName recompute.
        /// </summary>
        private string fullFileName;
        [NonSerialized]
        private string fullFileNameSource;
        /// <summary>
        /// Set only by LoadDataXml. A cacheFileSize of zero makes HasSessionChanged always report a
        /// change.
        /// </summary>
        private DateTime cacheFileLastWriteTime;
        private long cacheFileSize;
        /// <summary>
        /// Working copy of the connections while a batch is open. It is filled by BeginBatch and
        /// written by EndBatch.
        /// </summary>
        private List<Connection> batchConnections = new List<Connection>();
        
        public override IImage DashboardImageLarge => ImageResources.DashboardXmlLarge;
        
        public bool AutoRefresh { get; set; }

        public string FileName { get; set; }

        public string FullFileName
        {
            get
            {
                if (string.IsNullOrEmpty(fullFileName) || fullFileNameSource != FileName)
                {
                    fullFileName = FileManager.GetFullPath(FileName);
                    fullFileNameSource = FileName;
                }

                return fullFileName;
            }
        }

        public override IImage ImageLarge => ImageResources.DataSourceXMLLarge;

        public override IImage ImageSmall => ImageResources.DataSourceXMLSmall;

        public override bool AllowCustomImageDefaultValue => false;

        public override bool IsAuthenticateSupported => true;

        public override DataSourceType DataSourceType => DataSourceType.XML;
        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Normal;
        
        [XmlIgnore()]
        public override bool DefaultSettingsRequired => string.IsNullOrWhiteSpace(FileName);
        
        public override bool SupportBackup => true;

        public override bool SupportMasterKey => true;

        public override bool SupportOfflineMode => false;
        
        public override string SvgName => SvgNames.XML;

        public override string TypeName => BusinessResources.DataSourceType_XML;

        protected List<Connection> BatchConnections { get => batchConnections; set => batchConnections = value; }

        protected override OfflineMode OfflineModeOverride => OfflineMode.NotSupported;

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            XmlConnectionDataSource source = dataSource as XmlConnectionDataSource;
            if (source == null)
            {
                return;
            }

            source.FileName = FileName;
            source.AutoRefresh = AutoRefresh;
        }

        /// <summary>
        /// Only the outermost BeginBatch takes a snapshot, because nested calls find IsInBatch
        /// already true. A null result from GetConnections would reach AddRange.
        /// </summary>
        public override void BeginBatch()
        {
            if (!IsInBatch)
            {
                Connection[] list = GetConnections();
                BatchConnections.Clear();
                BatchConnections.AddRange(list);
            }

            base.BeginBatch();
        }
        
        /// <summary>
        /// Inside a batch this edits BatchConnections, and SaveData returns true without writing.
        /// Outside a batch it reloads the file, removes the connection and rewrites the whole list.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            List<Connection> list;

            if (IsInBatch)
            {
                list = BatchConnections;
            }
            else
            {
                list = new List<Connection>();
                
                Connection[] originalList = GetConnections();
                if (!ArrayUtils.IsNullOrEmpty(originalList))
                {
                    list.AddRange(originalList);
                }

            }

            DoRemove(list, connection);

            return SaveData(list);
        }

        /// <summary>
        /// The list is written only when base.EndBatch leaves IsInBatch false, so only the
        /// outermost EndBatch saves. The SaveData result is discarded.
        /// </summary>
        public override void EndBatch()
        {
            base.EndBatch();

            if (!IsInBatch)
            {
                SaveData(BatchConnections);
            }
        }

        public override Connection[] GetConnections()
        {
            using (DebugStopwatchManager.Create("Xml.GetConnections", true))
            {
                // A missing file is treated as an empty source rather than an error, and no
                // watcher is started for it.
                if (!File.Exists(FullFileName))
                {
                    return new Connection[0];
                }

                StartWatch(FullFileName);

                return LoadData();
            }
        }

        public override string GetDataSourceFileName()
        {
            return FullFileName;
        }

        /// <summary>
        /// Extensions are compared in lower case. For example, "D:\x\Team.RTSX" gives ".rtsx",
        /// which turns off local-specific settings and disables local favorites for the imported
        /// formats.
        /// </summary>
        public override DataSourceSettings GetDataSourceSettings()
        {
            DataSourceSettings data = base.GetDataSourceSettings();

            string RDSfile = FullFileName;
            if (RDSfile == null || data == null)
            {
                return data;
            }

            string ext = Path.GetExtension(RDSfile.ToLower());
            bool localSpecificsSettingsAllowed = (ext != ".rts" && ext != ".rtsx" && ext != ".rtsz");

            data.AllowLocalSpecificSettings = localSpecificsSettingsAllowed;
            data.DisableLocalFavorites = !localSpecificsSettingsAllowed;

            return data;
        }

        public override EditionMigrationFileInformation GetMigrationInformation()
        {
            return new XmlEditionMigrationFileInformation(this);
        }

        /// <summary>
        /// Reports a change when the file is gone or no XML load has recorded a size. Otherwise it
        /// compares the current size and last write time with the values recorded by LoadDataXml.
        /// Any difference in either value counts as a change.
        /// </summary>
        public override bool HasSessionChanged()
        {
            if (!File.Exists(FullFileName))
            {
                return true;
            }

            if (cacheFileSize == 0)
            {
                return true;
            }

            long size = FileUtils.GetFileSize(FullFileName);
            DateTime date = File.GetLastWriteTime(FullFileName);

            return size != cacheFileSize || date != cacheFileLastWriteTime;
        }

        /// <summary>
        /// When the file does not exist, an empty list is saved with the master-key prompt and
        /// master key temporarily cleared, so creating the file asks for no key. Both values are
        /// restored afterwards. The method returns true whether or not that save succeeded.
        /// </summary>
        public override bool Initialize()
        {
            base.Initialize();

            if (File.Exists(FullFileName))
            {
                return true;
            }
            
            bool prompt = PromptForMasterKeyPassword;
            SecureString password = MasterKey;
            
            PromptForMasterKeyPassword = false;
            MasterKey = StringUtils.EmptySecureString;
            
            SaveData(new List<Connection>());

            PromptForMasterKeyPassword = prompt;
            MasterKey = password;

            return true;
        }
        
        /// <summary>
        /// This source has no offline support, so any stored offline mode is reset after the base
        /// migration.
        /// </summary>
        public override void Migrate()
        {
            base.Migrate();

            if (OfflineMode != OfflineMode.NotSupported)
            {
                OfflineMode = OfflineMode.NotSupported;
            }
        }

        /// <summary>
        /// Copies the expanded data file into LocalApplicationDirectory under the same file name.
        /// For example, "%APPDATA%\x\Conn.xml" is copied into that directory as "Conn.xml".
        /// FileName is repointed only after the copy succeeds. Copy errors are logged and return
        /// false, leaving FileName unchanged.
        /// </summary>
        public override bool MigrateStandardEdition()
        {
            string source = Path.GetFullPath(VariableManager.ExpandEnvironmentVariables(FileName));
            string destination = Path.GetFullPath(VariableManager.ExpandEnvironmentVariables(FileUtils.Combine(FileManager.LocalApplicationDirectory, Path.GetFileName(source))));

            if (!CanMigrateStandardFile(source, destination))
            {
                return false;
            }

            try
            {
                System.IO.File.Copy(source, destination);

                FileName = destination;

                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                return false;
            }
        }
        
        /// <summary>
        /// Replaces the entire file contents with the given connections, with no merge against what
        /// is stored.
        /// </summary>
        public override bool? RestoreConnections(Connection[] connections)
        {
            List<Connection> list = new List<Connection>(connections);

            return SaveData(list);
        }

        /// <summary>
        /// On an IOException the user is asked whether to retry. Yes waits 1000 ms and tries once
        /// more, and a second failure propagates. No rethrows the original exception.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            using (DebugStopwatchManager.Create("XML.SaveConnection", true))
            {

                try
                {
                    return DoSave(connection);
                }
                catch (IOException)
                {
                    if (UIManager.ShowYesNoQuestionMessage(MsgResources.UnableToSaveLockedByAnotherProcess) == DialogResult.Yes)
                    {
                        UIManager.Sleep(1000);
                        return DoSave(connection);
                    }

                    throw;
                }
            }
        }

        public override void SetDefaultSettings()
        {
            base.SetDefaultSettings();
            FileName = Path.Combine(FileManager.DataSourceDefaultDirectory, "Connections.xml");
        }

        public override bool ShouldSerializeOfflineMode()
        {
            return false;
        }

        /// <summary>
        /// Dispatch is by exact extension. Anything other than the three import extensions is read
        /// as XML text.
        /// </summary>
        protected virtual Connection[] LoadData()
        {
            string extension = Path.GetExtension(FullFileName);

            if (extension != null)
            {
                switch (extension)
                {
                    case ".rts":
                    case ".rtsx":
                    case ".rtsz":
                        return LoadDataRoyalTS();
                }
            }

            string data = FileUtils.ReadAllText(FullFileName);

            return LoadDataXml(data);

        }

        private static void Refresh()
        {
            UIManager.FrmMain.RefreshView(true);
        }

        /// <summary>
        /// Inside a batch nothing is written and true is returned. An empty list is refused while
        /// Loaded is false. A missing target directory shows an error and fails rather than
        /// creating the directory.
        /// </summary>
        protected virtual bool SaveData(List<Connection> list)
        {
            if (IsInBatch)
            {
                return true;
            }

            if (list.Count == 0 && !Loaded)
            {
                return false;
            }

            string path = Path.GetDirectoryName(FullFileName);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                UIManager.ShowErrorMessage(MsgResources.UnableToSaveTheFileDirectoryDoesNotExistCrLfCrLf + path);
                return false;
            }

            string data = WriteXml(list.ToArray());
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }

            // The watcher is paused during the write so this save does not trigger an
            // auto-refresh. It is re-enabled in finally only if it was on before, even when
            // WriteAllText throws.
            bool watch = fileSystemWatcher.EnableRaisingEvents;
            if (watch)
            {
                fileSystemWatcher.EnableRaisingEvents = false;
            }
            try
            {
                System.IO.File.WriteAllText(FullFileName, data);
            }
            finally
            {
                if (watch)
                {
                    fileSystemWatcher.EnableRaisingEvents = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes any entry matched by DoRemove and then appends the connection. The return value
        /// encodes the outcome. If DoRemove returned false and the save succeeded, the result is
        /// false. If DoRemove returned true and the save succeeded, the result is true. If the save
        /// failed, the result is null.
        /// </summary>
        private bool? DoSave(Connection connection)
        {
            List<Connection> list;

            if (IsInBatch)
            {
                list = BatchConnections;
            }
            else
            {
                list = new List<Connection>();

                Connection[] originalList = GetConnections();
                if (!ArrayUtils.IsNullOrEmpty(originalList))
                {
                    list.AddRange(originalList);
                }
            }

            bool remove = DoRemove(list, connection);

            if (connection != null)
            {
                list.Add(connection);
            }

            bool saveData = SaveData(list);

            // The single & evaluates both operands, but both are plain locals here, so this
            // behaves the same as &&.
            if (!remove & saveData)
            {
                return false;
            }

            if (remove && saveData)
            {
                return true;
            }

            return null;
        }

        /// <summary>
        /// If another data source has become active, the watcher is switched off instead of
        /// refreshing. Watcher events arrive on a worker thread, so the refresh goes through
        /// ThreadManager.Invoke.
        /// </summary>
        private void FileSystemWatcherOnChanged(object sender, FileSystemEventArgs args)
        {
            if (ConnectionManager.DataSource != this)
            {
                fileSystemWatcher.EnableRaisingEvents = false;
                return;
            }

            ThreadManager.Invoke(Refresh);
        }

        private Connection[] LoadDataRoyalTS()
        {
            // Imported formats are never written back, so the source is marked read-only before
            // importing. The file size and write time are not recorded on this path.
            IsReadOnly = true;

            string extension = Path.GetExtension(FullFileName);

            if (extension != null)
            {
                switch (extension)
                {
                    case ".rts":
                        return RoyalTSImporter.Import(FullFileName);
                    case ".rtsx":
                        return RoyalTSV2Importer.Import(FullFileName);
                    case ".rtsz":
                        return RoyalTSV3Importer.Import(FullFileName);
                }
            }

            return new Connection[0];
        }

        /// <summary>
        /// The size and write time are read after parsing, and HasSessionChanged compares later
        /// checks against them.
        /// </summary>
        private Connection[] LoadDataXml(string data)
        {
            Connection[] result = ReadXml(data);
            cacheFileSize = FileUtils.GetFileSize(FullFileName);
            cacheFileLastWriteTime = File.GetLastWriteTime(FullFileName);

            return result;
        }

        /// <summary>
        /// Runs only when AutoRefresh is on and the watcher is not already raising events. The
        /// handler is removed before it is added so repeated calls leave one subscription. Events
        /// are enabled only if the watched directory exists.
        /// </summary>
        private void StartWatch(string fileName)
        {
            if (!AutoRefresh || fileSystemWatcher.EnableRaisingEvents)
            {
                return;
            }

            fileSystemWatcher.Filter = Path.GetFileName(fileName);
            fileSystemWatcher.Path = Path.GetDirectoryName(fileName);
            fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;

            fileSystemWatcher.Changed -= FileSystemWatcherOnChanged;
            fileSystemWatcher.Changed += FileSystemWatcherOnChanged;

            if (fileSystemWatcher.Path == null)
            {
                return;
            }

            fileSystemWatcher.EnableRaisingEvents = Directory.Exists(fileSystemWatcher.Path);
        }

        /// <summary>
        /// Plans moving the XML file next to the current options file during an edition migration.
        /// For example, options file "C:\cfg\opts.cfg" with FileName "D:\data\Connections.xml"
        /// gives Destination "C:\cfg\Connections.xml". Source and Destination stay unset when
        /// either path part is empty, and Migrate then does nothing.
        /// </summary>
        public class XmlEditionMigrationFileInformation : EditionMigrationFileInformation
        {
            public XmlEditionMigrationFileInformation(BaseConnectionDataSource dataSource)
                : base(dataSource)
            {
                XmlConnectionDataSource xmlDataSource = Datasource as XmlConnectionDataSource;
                if (xmlDataSource == null)
                {
                    return;
                }

                string directoryName = Path.GetDirectoryName(FileManager.CurrentOptionFileName);
                string fileName = Path.GetFileName(xmlDataSource.FileName);

                if (string.IsNullOrEmpty(directoryName) || string.IsNullOrEmpty(fileName))
                {
                    return;
                }

                Destination = Path.Combine(directoryName, fileName);
                Source = xmlDataSource.FileName;
            }

            /// <summary>
            /// Returns without copying when Source and Destination are equal. When IsConflicted is
            /// set, the user chooses. Yes overwrites, and any other answer skips the copy and
            /// leaves FileName unchanged. After a copy, the data source's FileName points at
            /// Destination.
            /// </summary>
            public override void Migrate()
            {
                base.Migrate();

                if (Datasource == null || string.IsNullOrEmpty(Source) || string.IsNullOrEmpty(Destination))
                {
                    return;
                }

                if (Source == Destination)
                {
                    return;
                }

                bool overwrite = false;
                bool exist = IsConflicted;

                if (IsConflicted)
                {
                    string message = string.Format(MsgResources.TheFileXAlreadyExistsInTheDestinationFolderWhatWillYouDoWithIt, Path.GetFileName(Source));
                    if (UIManager.ShowYesNoCancelMessage(null, message, MsgResources.OverwriteTheFile, MsgResources.SkipTheFile) == DialogResult.Yes)
                    {
                        overwrite = true;
                    }
                }

                if (exist == false || overwrite == true)
                {
                    System.IO.File.Copy(Source, Destination, overwrite);

                    XmlConnectionDataSource xmlDataSource = Datasource as XmlConnectionDataSource;

                    if (xmlDataSource == null)
                    {
                        return;
                    }

                    xmlDataSource.FileName = Destination;
                }
            }
        }
    }
}
