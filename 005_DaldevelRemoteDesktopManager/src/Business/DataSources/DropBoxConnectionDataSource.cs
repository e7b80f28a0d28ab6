/*
 * Keeps a list of remote-desktop connections in one file stored in Dropbox, or in a local copy of
 * that file when Mode is Offline. Reads go through GetConnections, which checks the token,
 * compares the server's modified time with the last one seen, downloads only when needed and
 * parses a cached local file. Every save reads the current list, merges the changes into it and
 * writes the whole file back through SaveObjectToDropBox. Failed uploads leave the list in a
 * pending buffer, which Tick tries again. Batches collect changes in BatchConnections and write
 * them once at the outermost EndBatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dropbox.Api;
using Dropbox.Api.Files;
using System.IO;
using System.Xml.Serialization;
using Daldevel.Utils;
using System.Xml.Linq;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class DropBoxConnectionDataSource : BaseXmlConnectionDataSource
    {
        /// <summary>
        /// Holds the snapshot taken by BeginBatch plus every connection saved during the batch.
        /// EndBatch merges this list in a single write.
        /// </summary>
        private List<Connection> BatchConnections { get; set; }

        public bool SupportLocal => true;

        [System.ComponentModel.DefaultValue("")]
        public string Directory { get; set; }

        /// <summary>
        /// Follows the XmlSerializer ShouldSerialize pattern, so the interval is left out of the
        /// XML when it equals 300, the value the constructor sets.
        /// </summary>
        public override bool ShouldSerializeAutoRefreshInterval()
        {
            return AutoRefreshInterval != 300;
        }

        public DropBoxConnectionDataSource()
        {
            BatchConnections = new List<Connection>();
            Email = string.Empty;
            FileName = string.Empty;
            Directory = string.Empty;
            LocalPath = string.Empty;
            UserToken = string.Empty;
            UserSecret = string.Empty;
            AutoRefreshInterval = 300;
            UseCurrentDropBoxSession = true;
            Mode = DropboxMode.Online;
            ManualAuthentication = false;
            UseExpect100Continue = false;
            ForceSsl3 = false;
        }

        /// <summary>
        /// Pending list from an upload that failed. SaveConnectionBuffer sends it again on each
        /// Tick until an upload succeeds.
        /// </summary>
        private Connection[] buffer;
        public override Core.Graphics.IImage DashboardImageLarge
        {
            get
            {
                return Managers.ImageResources.DashboardDropBoxLarge;
            }
        }
        public override Core.Graphics.IImage ImageLarge
        {
            get
            {
                return Managers.ImageResources.DataSourceDropBoxLarge;
            }
        }
        public override Core.Graphics.IImage ImageSmall
        {
            get
            {
                return Managers.ImageResources.DataSourceDropBoxSmall;
            }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool AllowRetry { get; set; }

        public override DataSourceType DataSourceType
        {
            get { return DataSourceType.DropBox; }
        }
        public override DataSourceUsage DataSourceUsage
        {
            get { return DataSourceUsage.Normal; }
        }
        [XmlIgnore]
        public override bool DefaultSettingsRequired
        {
            // True when Name or FileName is blank. SetDefaultSettings fills both with "Dropbox"
            // and "connections.xml".
            get { return string.IsNullOrWhiteSpace(this.Name) || string.IsNullOrWhiteSpace(this.FileName); }
        }
        [System.ComponentModel.DefaultValue("")]
        public string Email { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string FileName { get; set; }
        [System.ComponentModel.DefaultValue(false)]
        public bool ForceSsl3 { get; set; }

        public override bool IsAuthenticateSupported
        {
            get { return true; }
        }

        [System.ComponentModel.DefaultValue("")]
        public string LocalPath { get; set; }

        [System.ComponentModel.DefaultValue(false)]
        public bool ManualAuthentication { get; set; }

        [System.ComponentModel.DefaultValue(DropboxMode.Online)]
        public DropboxMode Mode { get; set; }

        [XmlIgnore]
        public string Password
        {
            get
            {
                // Only the converted form in SafePassword is serialized, because this plain
                // property is XmlIgnore. An empty stored value gives an empty string without
                // calling the converter.
                return string.IsNullOrEmpty(SafePassword) ? string.Empty : Managers.UnsafeEncryptionManager.Deobfuscate(SafePassword, Key());
            }
            set
            {
                // Null and empty both store an empty string, so reading back always gives
                // string.Empty and never null.
                if (string.IsNullOrEmpty(value))
                {
                    SafePassword = string.Empty;
                }
                else
                {
                    SafePassword = Managers.UnsafeEncryptionManager.Obfuscate(value, Key());
                }
            }
        }
        public string SafePassword { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string SafeUserSecret { get; set; }

        [System.ComponentModel.DefaultValue("")]
        public string SafeUserToken { get; set; }

        public override bool SupportMasterKey
        {
            get { return true; }
        }

        public override bool SupportOfflineMode
        {
            get { return true; }
        }

        public override string SvgName
        {
            get { return Managers.SvgNames.DropBox; }
        }

        public override string TypeName
        {
            get { return BusinessResources.DataSourceType_Dropbox; }
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool UseCurrentDropBoxSession { get; set; }
        [System.ComponentModel.DefaultValue(false)]
        public bool UseExpect100Continue { get; set; }

        [XmlIgnore]
        public string UserSecret
        {
            get
            {
                // Works like Password: it reads and writes SafeUserSecret through
                // UnsafeEncryptionManager with Key().
                return string.IsNullOrEmpty(SafeUserSecret) ? string.Empty : Managers.UnsafeEncryptionManager.Deobfuscate(SafeUserSecret, Key());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SafeUserSecret = string.Empty;
                }
                else
                {
                    SafeUserSecret = Managers.UnsafeEncryptionManager.Obfuscate(value, Key());
                }
            }
        }

        [XmlIgnore]
        public string UserToken
        {
            get
            {
                // Works like Password, backed by SafeUserToken. DoValidateToken assigns a fresh
                // token here when the stored one fails.
                return string.IsNullOrEmpty(SafeUserToken) ? string.Empty : Managers.UnsafeEncryptionManager.Deobfuscate(SafeUserToken, Key());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SafeUserToken = string.Empty;
                }
                else
                {
                    SafeUserToken = Managers.UnsafeEncryptionManager.Obfuscate(value, Key());
                }
            }
        }

        /// <summary>
        /// Returns false for an empty token or for any error except a network one, so a false
        /// result makes DoValidateToken ask for a new token. When any exception, including any
        /// inner exception of a flattened AggregateException, is a WebException, the error is
        /// logged and the original caught exception is rethrown. A network failure therefore
        /// reaches the caller instead of being treated as a bad token.
        /// </summary>
        public static bool ValidateAccessToken(string accessToken)
        {
            try
            {
                if (string.IsNullOrEmpty(accessToken))
                {
                    return false;
                }

                var dropBoxClient = Managers.DropBoxManager.GetDropBoxClient(accessToken);
                // Blocks on the async call. Failures arrive wrapped in AggregateException, which
                // is why the catch flattens it.
                var account = dropBoxClient.Users.GetCurrentAccountAsync().Result;

                return account != null;
            }
            catch (Exception ex)
            {
                List<Exception> ax = new List<Exception>();
                AggregateException a = ex as AggregateException;
                if (a != null)
                {
                    ax.AddRange(a.Flatten().InnerExceptions);
                }
                else
                {
                    ax.Add(ex);
                }

                foreach (var e in ax)
                {
                    if (e is System.Net.WebException)
                    {
                        Managers.LogManager.LogSilentError(e, true);
                        throw;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// After the base copy, this instance's Dropbox fields are written onto the given data
        /// source. The call does nothing more when that source is not a
        /// DropBoxConnectionDataSource.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            DropBoxConnectionDataSource source = dataSource as DropBoxConnectionDataSource;

            if (source == null)
            {
                return;
            }

            source.FileName = this.FileName;
            source.Email = this.Email;
            source.AlwaysAskForPassword = this.AlwaysAskForPassword;
            source.AllowRetry = this.AllowRetry;
            // Setting the plain properties makes the target convert each value again with its own
            // setter.
            source.Password = this.Password;
            source.Directory = this.Directory;
            source.UserSecret = this.UserSecret;
            source.UserToken = this.UserToken;
            source.UseCurrentDropBoxSession = this.UseCurrentDropBoxSession;
            source.Mode = this.Mode;
            source.LocalPath = this.LocalPath;
        }

        public override void BeginBatch()
        {
            // The snapshot is taken only when no batch is open yet, so nested BeginBatch calls
            // keep the first snapshot.
            if (!IsInBatch)
            {
                var connections = this.GetConnections();
                this.BatchConnections.Clear();
                this.BatchConnections.AddRange(connections);
            }
            base.BeginBatch();
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();

            this.Password = string.Empty;
            this.Email = string.Empty;
        }

        public override bool DeleteConnection(Connection connection)
        {
            List<Connection> list;;
            // Inside a batch the connection is removed from the batch list, but the save still
            // happens at once instead of waiting for EndBatch.
            if (this.IsInBatch)
            {
                list = BatchConnections;
            }
            else
            {
                list = new List<Connection>();
                var connList = this.GetConnections();
                if (connList.IsNullOrEmpty() == false)
                {
                    list.AddRange(connList);
                }
            }

            // The list is rewritten without the connection and saved as a whole, because the
            // remote file always holds the full list.
            DataSources.BaseConnectionDataSource.DoRemove(list, connection);
            return this.SaveObjectToDropBox(list, true);
        }

        public override void EndBatch()
        {
            base.EndBatch();
            // Saves only when the base call has closed the outermost batch. SaveConnections
            // fetches the list again and merges BatchConnections into it, so when one connection
            // appears twice the later entry wins.
            if (!this.IsInBatch)
            {
                this.SaveConnections(this.BatchConnections);
            }
        }

        public override Connection[] GetConnections()
        {
            // Offline path: for example LocalPath "C:\Data", Directory "\Team" and FileName
            // "connections.xml" give "C:\Data\Team\connections.xml" before variables are expanded.
            // A missing file gives an empty array.
            if (this.SupportLocal && this.Mode == DropboxMode.Offline)
            {
                string path = FileUtils.Combine(this.LocalPath, this.Directory.TrimStart('\\'));
                path = FileUtils.Combine(path, this.FileName);
                path = Managers.VariableManager.ExpandVariables(path);

                if (File.Exists(path) == false)
                {
                    return new Connection[0];
                }

                string content = FileUtils.ReadAllText(path);
                try
                {
                    return this.ReadContent(content);
                }
                catch (Exception ex)
                {
                    Managers.LogManager.LogDebug(ex, false, true);

                    if (ex is XmlDeserializationException)
                    {
                        // Only deserialization errors show the raw content to the user. Every
                        // error is logged and then rethrown.
                        Managers.UIManager.ShowWarningMessage(MsgResources.UnableToDeserializeTheDropboxContentCrLfX + content);
                    }
                    throw;
                }
            }
            else
            {
                // Without an internet connection this throws at once, before any Dropbox call.
                if (!Managers.BusinessManager.ApplicationService.IsInternetConnected)
                {
                    throw new Exception(MsgResources.InternetIsNotAvailable);
                }

                try
                {
                    this.DoValidateToken();

                    var dropBoxClient = Managers.DropBoxManager.GetDropBoxClient(this.UserToken);

                    // Builds the Dropbox path: Directory "Team\Sub" and FileName "connections.xml"
                    // become "Team/Sub/connections.xml" and then "/Team/Sub/connections.xml".
                    string fileName = Path.Combine(this.Directory, this.FileName).Replace("\\", "/");
                    if (!fileName.StartsWith("/"))
                        fileName = "/" + fileName;

                    var serverModifiedDate = this.GetServerModifiedDate(dropBoxClient, fileName);
                    // When the server copy is not newer, the file cached by an earlier download is
                    // parsed and no download happens.
                    if (!this.NeedsRefresh(serverModifiedDate))
                    {
                        return LoadFileData(FileUtils.Combine(Managers.FileManager.GetDataSourceDirectory(this), this.FileName));
                    }

                    var response = dropBoxClient.Files.DownloadAsync(fileName);
                    var data = response.Result.GetContentAsByteArrayAsync().Result;

                    File.WriteAllBytes(FileUtils.Combine(Managers.FileManager.GetDataSourceDirectory(this), this.FileName), data);

                    // Set only after the download has been written to disk, so a failed download
                    // leads to a new attempt on the next call.
                    this.lastServerModifiedDate = serverModifiedDate;
                    return LoadFileData(FileUtils.Combine(Managers.FileManager.GetDataSourceDirectory(this), this.FileName));
                }
                catch (Exception ex)
                {
                    List<Exception> ax = new List<Exception>();
                    AggregateException a = ex as AggregateException;
                    if (a != null)
                    {
                        ax.AddRange(a.Flatten().InnerExceptions);
                    }
                    else
                    {
                        ax.Add(ex);
                    }

                    // A GetMetadataError from the metadata lookup gives an empty list instead of
                    // an error. Any other failure is logged and turned into TryGoOfflineException.
                    foreach (var e in ax)
                    {
                        if (e is ApiException<GetMetadataError>)
                        {
                            return new Connection[0];
                        }
                    }
                    Managers.LogManager.LogDebug(ex, false, true);
                    throw new TryGoOfflineException();
                }
            }
        }

        /// <summary>
        /// Parses the file in CurrentDataSourceDirectory as XML and times the call with a debug
        /// stopwatch.
        /// </summary>
        public override IEnumerable<Connection> LoadConnectionsFromCustomOfflineFile()
        {
            using (Managers.DebugStopwatchManager.Create("LoadConnectionsFromCustomOfflineFile", true))
            {
                return this.LoadData();
            }
        }

        public override bool? SaveConnection(Connection connection)
        {
            if (this.IsInBatch)
            {
                // Inside a batch the connection is only added to the list, without removing
                // duplicates. EndBatch resolves them.
                this.BatchConnections.Add(connection);
                return true;
            }
            else
            {
                var list = new List<Connection>();
                var connList = this.GetConnections();
                if (connList.IsNullOrEmpty() == false)
                {
                    list.AddRange(connList);
                }
                // A null connection saves the fetched list unchanged. Otherwise any existing copy
                // is removed first, so the saved connection replaces it.
                if (connection != null)
                {
                    BaseConnectionDataSource.DoRemove(list, connection);
                    list.Add(connection);
                }

                return this.SaveObjectToDropBox(list, true);
            }
        }

        public void SaveConnectionBuffer()
        {
            if (this.buffer == null)
                return;

            var list = this.buffer.ToList();
            // The buffer is cleared before the save. A failed upload fills it again through
            // PersistBuffer, so the next Tick retries.
            this.buffer = null;

            this.SaveObjectToDropBox(list, true);
        }

        public bool? SaveConnections(List<Connection> connectionList)
        {
            var list = new List<Connection>();
            var connList = this.GetConnections();
            if (connList.IsNullOrEmpty() == false)
            {
                list.AddRange(connList);
            }
            // Each connection replaces a matching entry or is appended, in list order. With
            // duplicates, the last one wins.
            if (connectionList.Count > 0)
            {
                foreach (Connection connection in connectionList)
                {
                    DataSources.BaseConnectionDataSource.DoRemove(list, connection);
                    list.Add(connection);
                }
            }
            return this.SaveObjectToDropBox(list, true);
        }

        public override void SetDefaultSettings()
        {
            base.SetDefaultSettings();
            this.Name = "Dropbox";
            this.FileName = "connections.xml";
        }

        /// <summary>
        /// Every tick also retries the pending upload buffer, if there is one.
        /// </summary>
        public override void Tick()
        {
            base.Tick();
            this.SaveConnectionBuffer();
        }

        protected Connection[] LoadData()
        {
            string content = FileUtils.ReadAllText(FileUtils.Combine(Managers.FileManager.CurrentDataSourceDirectory, this.FileName));

            return this.ReadXml(content);
        }

        protected Connection[] ReadContent(string content)
        {
            // Royal TS files (.rts, .rtsx, .rtsz) are imported and mark the data source read-only.
            // Any other extension is parsed as this class's XML.
            switch (FileUtils.GetExtension(this.FileName))
            {
                case ".rts":
                    this.IsReadOnly = true;
                    return Importers.RoyalTSImporter.ImportFromFileContent(content);
                case ".rtsx":
                    this.IsReadOnly = true;
                    return Importers.RoyalTSV2Importer.ImportFromFileContent(content);
                case ".rtsz":
                    this.IsReadOnly = true;
                    return Importers.RoyalTSV3Importer.ImportFromFileContent(content);
            }

            return this.ReadXml(content);
        }

        /// <summary>
        /// Server modified time of the last file downloaded by this instance. It starts null, so
        /// the first GetConnections always downloads.
        /// </summary>
        DateTime? lastServerModifiedDate;
        private static string Key()
        {
            return "{OBFUSCATION-KEY-PLACEHOLDER}";
        }

        /// <summary>
        /// Keeps the stored token when it validates. Otherwise it asks DropBoxManager for a new one
        /// and throws UserCancelConnectionException when none is given. A new token is stored in
        /// UserToken, and the options are saved at once so it is kept.
        /// </summary>
        private void DoValidateToken()
        {
            if (ValidateAccessToken(UserToken))
            {
                return;
            }

            this.UserToken = Managers.DropBoxManager.GetAccessToken();

            if (string.IsNullOrEmpty(this.UserToken))
            {
                throw new UserCancelConnectionException();
            }

            this.SaveDataSource();
        }
        private DateTime? GetServerModifiedDate(DropboxClient dropBoxClient, string fileName)
        {
            // Returns null when the path has no metadata or is not a file. An ApiException from
            // this call reaches GetConnections' catch.
            var metadata = dropBoxClient.Files.GetMetadataAsync(fileName).Result;

            if (metadata == null)
            {
                return null;
            }

            Dropbox.Api.Files.FileMetadata fileData = metadata.AsFile;

            if (fileData == null)
            {
                return null;
            }

            return fileData.ServerModified;
        }

        /// <summary>
        /// The file is chosen by FileName's extension: ".xml" is read as XML and the Royal TS
        /// formats go to their importers. Every non-".xml" name sets IsReadOnly, and an unknown
        /// extension gives an empty array.
        /// </summary>
        private Connection[] LoadFileData(string path)
        {
            if (Path.GetExtension(this.FileName) == ".xml")
            {
                return this.ReadXml(File.ReadAllText(path));
            }
            else
            {
                this.IsReadOnly = true;

                switch (Path.GetExtension(this.FileName))
                {
                    case ".rts":
                        return Importers.RoyalTSImporter.Import(path);
                    case ".rtsx":
                        return Importers.RoyalTSV2Importer.Import(path);
                    case ".rtsz":
                        return Importers.RoyalTSV3Importer.Import(path);
                }
            }
            return new Connection[0];
        }

        /// <summary>
        /// Also validates the token. With no earlier download it returns true; with no server date
        /// it returns false. Otherwise it refreshes only when the server copy is strictly newer: a
        /// last time of 10:00 and a server time of 10:05 refresh, while equal times reuse the
        /// cache.
        /// </summary>
        private bool NeedsRefresh(DateTime? fetchedServerModifiedDate)
        {
            this.DoValidateToken();

            if (!lastServerModifiedDate.HasValue)
            {
                return true;
            }

            if (!fetchedServerModifiedDate.HasValue)
            {
                return false;
            }

            return lastServerModifiedDate.Value < fetchedServerModifiedDate.GetValueOrDefault();
        }

        /// <summary>
        /// Stores the list as the pending buffer when useBuffer is true and returns useBuffer. A
        /// failed upload with buffering therefore reports true to callers, since the data is queued
        /// for Tick.
        /// </summary>
        private bool PersistBuffer(List<Connection> list, bool useBuffer)
        {
            // Backup the buffer
            if (useBuffer)
            {
                this.buffer = list.ToArray();
            }

            return useBuffer;
        }

        private void SaveDataSource()
        {
            // Replaces the entry with the same ID in the options list with this instance, or just
            // adds it when no entry matches, then saves the options.
            var ds = Managers.OptionManager.Options.DataSourceList.FirstOrDefault(x => x.ID == this.ID);
            Managers.OptionManager.Options.DataSourceList.Remove(ds);
            Managers.OptionManager.Options.DataSourceList.Add(this);
            Managers.OptionManager.SaveOptions(false);
        }

        private bool SaveObjectToDropBox(List<Connection> list, bool useBuffer)
        {
            // Offline saves write straight to the local path. A missing directory shows an error
            // and returns false, and empty serialized content returns false as well.
            if (this.SupportLocal && this.Mode == DropboxMode.Offline)
            {
                string path = FileUtils.Combine(this.LocalPath, this.Directory.TrimStart('\\'));
                path = FileUtils.Combine(path, this.FileName);
                path = Managers.VariableManager.ExpandVariables(path);

                string directory = System.IO.Path.GetDirectoryName(path);

                if (string.IsNullOrEmpty(directory) == false && System.IO.Directory.Exists(directory) == false)
                {
                    Managers.UIManager.ShowErrorMessage(MsgResources.UnableToSaveTheFileDirectoryDoesNotExistCrLfCrLf + directory);
                    return false;
                }

                string content = this.WriteXml(list.ToArray());

                if (string.IsNullOrEmpty(content))
                {
                    return false;
                }

                // Up to five write attempts with a 250 ms sleep after each failure, about 1.25 s
                // in all, before returning false.
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        System.IO.File.WriteAllText(path, content);
                        return true;
                    }
                    catch (Exception)
                    {
                        Managers.UIManager.Sleep(250);
                    }
                }

                return false;
            }
            else
            {

                try
                {
                    Business.DataSources.BaseConnectionDataSource.DoRemove(list, null);

                    var content = this.WriteXml(list.ToArray());

                    if (string.IsNullOrEmpty(content))
                    {
                        return false;
                    }

                    // The XML is written to CurrentDataSourceDirectory first and then uploaded
                    // from that file, so a local copy exists even when the upload fails.
                    System.IO.File.WriteAllText(FileUtils.Combine(Managers.FileManager.CurrentDataSourceDirectory, this.FileName), content);

                    try
                    {
                        string dropBoxFieldName = Path.Combine(Directory, FileName).Replace("\\", "/");
                        if (!dropBoxFieldName.StartsWith("/"))
                            dropBoxFieldName = "/" + dropBoxFieldName;

                        var dropBoxClient = Managers.DropBoxManager.GetDropBoxClient(UserToken);
                        using (var fileStream = new FileStream(FileUtils.Combine(Managers.FileManager.CurrentDataSourceDirectory, this.FileName), FileMode.Open))
                        {
                            // Overwrites the Dropbox file without renaming and stamps it with the
                            // local current time. Wait() blocks until the upload finishes or
                            // throws.
                            dropBoxClient.Files.UploadAsync(dropBoxFieldName, WriteMode.Overwrite.Instance, clientModified: DateTime.Now, autorename: false, body: fileStream).Wait();
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Managers.LogManager.LogSilentError(ex, true);
                    }

                    // Reached only after a failed upload: the error was logged, so the list is
                    // buffered for a retry on Tick.
                    return PersistBuffer(list, true);
                }
                catch (Exception ex)
                {
                    Managers.LogManager.LogSilentError(ex, true);
                    // Failures before the upload, such as serialization or the local write, buffer
                    // the list only when the caller asked for it.
                    return PersistBuffer(list, useBuffer);
                }
            }
        }
    }
}
