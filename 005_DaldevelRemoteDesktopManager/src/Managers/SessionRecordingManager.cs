/*
 * Works out where and under what name a remote session recording is written, and later moves
 * finished local recordings into their final folder. Recording settings (mode, target, file name
 * mode, directory mode) are read from the connection first. When a setting is inherited, they come
 * from the groups returned by GroupConnectionTypeManager.GetInheritedGroups, scanned from the last
 * element back, or from the root connection. ResolveSessionRecordingPath must run before Save for
 * the same connection log ID: it stores the destination and local folder in a static list that
 * Save consumes. CreateRecordingInfo writes an .rfi file beside each recorded data file, and Save
 * reads those .rfi files back to copy each pair to the destination and then delete the local
 * copies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SessionRecordingManager
    {
        /// <summary>
        /// Extension of the sidecar file that CreateRecordingInfo writes next to each data file.
        /// GetLocalSessionRecordingFiles searches with the literal pattern "*.rfi", so the two must
        /// stay in step.
        /// </summary>
        public const string INFO_FILENAME_EXTENSION = ".rfi";
        /// <summary>
        /// Carries no leading dot, unlike the extensions returned by GetExtensionFromRecordingType.
        /// </summary>
        public const string TRP_EXTENSION = "trp";

        // Key = Connection Log ID,  Value = resolved recording path and local path, separated by ';'
        private static readonly List<KeyValuePair<String, String>> CurrentRecordingPathsList = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Returns a constant false whatever the edition or settings.
        /// </summary>
        public static bool SupportSessionRecording
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Viewing requires all three checks to pass: the connection manager is ready or offline,
        /// no private connection manager is current, and the user holds the ViewRecordings security
        /// right.
        /// </summary>
        public static bool CanViewSessionRecordings
        {
            get
            {
                if (!ConnectionManager.IsReadyOrOffline)
                    return false;

                if (PrivateConnectionManager.IsCurrent)
                    return false;

                return SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ViewRecordings);
            }
        }

        /// <summary>
        /// Writes the metadata sidecar for a finished recording. The data file's size is read from
        /// disk, all values are stored as string attributes, and the result is saved as the data
        /// file's base name plus .rfi in the same folder. Any failure, such as a missing data file
        /// (FileInfo.Length throws) or a null hashValue (Convert.ToBase64String throws), is logged
        /// silently and no .rfi is written, so Save will not find that recording.
        /// </summary>
        public static void CreateRecordingInfo(string connectionID, string repositoryID, string connectionLogID, SessionRecordingType recordingType, string fileName, int startTime, int duration, byte[] hashValue, string host, int connectionType)
        {
            try
            {
                var fileInfo = new FileInfo(fileName);
                var fileSize = fileInfo.Length;

                var infos = new SessionRecordingInfo();
                infos.RecordingType = recordingType;
                infos.Host = host;
                infos.SetAttribute("ConnectionID", connectionID);
                infos.SetAttribute("RepositoryID", repositoryID);
                infos.SetAttribute("ConnectionLogID", connectionLogID);
                infos.SetAttribute("StartTime", startTime.ToString());
                infos.SetAttribute("Duration", duration.ToString());
                infos.SetAttribute("FileSize", fileSize.ToString());
                infos.SetAttribute("HashValue", Convert.ToBase64String(hashValue));
                infos.SetAttribute("ConnectionType", connectionType.ToString());

                var path = Path.GetDirectoryName(fileName);
                FileUtils.EnsureDirectoryExists(path);
                // Example: data file C:\Rec\abc.webm produces C:\Rec\abc.rfi.
                // GetLocalSessionRecordingFiles later reverses this by changing the .rfi extension
                // back according to RecordingType.
                SerializationManager.SaveObjectToFile(FileUtils.Combine(path, Path.GetFileNameWithoutExtension(fileName) + INFO_FILENAME_EXTENSION), infos);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
            }
        }

        /// <summary>
        /// Builds the full recording file path from a folder and the connection's file name mode.
        /// It returns the path, whether that path is non-blank, and a third flag set only when
        /// FormatFileNameNoInherit returned null. A null connection yields a null path with both
        /// flags false.
        /// </summary>
        public static FormatFileNameResult FormatFileName(string path, Connection connection, string connectionLogID, SessionRecordingType recordingType)
        {
            if (connection == null) return new FormatFileNameResult(null, false, false);

            string fileName = string.Empty;
            // Computed first so every naming branch, including the dated fallback below, uses the
            // same extension.
            string extension = GetExtensionFromRecordingType(recordingType);

            // Inherit walks the groups, UseTopLevelConnection applies the root connection's own
            // mode, and the four concrete modes are applied to the connection itself. Any other
            // mode leaves fileName empty and falls to the dated default.
            switch (connection.Recording.FileNameMode)
            {
                case SessionRecordingFileNameMode.Inherit:
                    // Groups are visited from the last element returned back to the first. The
                    // first non-null group whose mode is not Inherit decides the name, and the
                    // break after the inner switch ends the loop even for a mode the inner switch
                    // does not list.
                    foreach (var connectionToProcess in GroupConnectionTypeManager.GetInheritedGroups(connection, true).AsEnumerable().Reverse())
                    {

                        if (connectionToProcess != null)
                        {
                            switch (connectionToProcess.Recording.FileNameMode)
                            {
                                case SessionRecordingFileNameMode.Inherit:
                                    continue;
                                case SessionRecordingFileNameMode.ConnectionLogID:
                                case SessionRecordingFileNameMode.ConnectionNameWithDate:
                                case SessionRecordingFileNameMode.ConnectionName:
                                case SessionRecordingFileNameMode.CustomPromptNameOnStart:
                                    // The group supplies only the naming rule and its custom name
                                    // settings; the name itself is still the recorded connection's
                                    // NameExpanded.
                                    fileName = FormatFileNameNoInherit(connectionToProcess, extension, connectionLogID, connection.NameExpanded);
                                    break;
                                case SessionRecordingFileNameMode.UseTopLevelConnection:
                                    fileName = FormatFileNameNoInherit(RootConnectionManager.RootConnection, extension, connectionLogID, connection.NameExpanded);
                                    break;
                            }
                            break;
                        }
                    }
                    break;
                case SessionRecordingFileNameMode.UseTopLevelConnection:
                    fileName = FormatFileNameNoInherit(RootConnectionManager.RootConnection, extension, connectionLogID, connection.NameExpanded);
                    break;
                case SessionRecordingFileNameMode.ConnectionLogID:
                case SessionRecordingFileNameMode.ConnectionNameWithDate:
                case SessionRecordingFileNameMode.ConnectionName:
                case SessionRecordingFileNameMode.CustomPromptNameOnStart:
                    fileName = FormatFileNameNoInherit(connection, extension, connectionLogID, connection.NameExpanded);
                    break;
            }

            // null comes from FormatFileNameNoInherit, either when the name prompt returns a blank
            // name or when the mode is one it does not handle, so no path is produced.
            if (fileName == null)
                return new FormatFileNameResult(null, false, true);

            // Empty means no rule applied (no deciding group, or an unlisted mode). The name then
            // follows the pattern NameExpanded_yyyy-MM-ddTHH-mm-ss plus extension, in UTC, with
            // colons turned into dashes because ':' is not allowed in Windows file names.
            if (fileName == string.Empty)
                fileName = connection.NameExpanded + "_" + DateTime.UtcNow.ToString("s").Replace(":", "-") + extension;

            // Variables are expanded before sanitising, so characters introduced by a substituted
            // value are also replaced; invalid path characters become '_'.
            path = VariableManager.ReplaceVariables(path, connection);
            if (!String.IsNullOrEmpty(path))
            {
                foreach (char invalidChar in Path.GetInvalidPathChars())
                    path = path.Replace(invalidChar, '_');
            }

            // The file name is checked against the stricter invalid file name set, which includes
            // the path separators, so a variable value containing '\' cannot add a subfolder; such
            // characters become '-'.
            fileName = VariableManager.ReplaceVariables(fileName, connection);
            if (!String.IsNullOrEmpty(fileName))
            {
                foreach (char invalidChar in Path.GetInvalidFileNameChars())
                    fileName = fileName.Replace(invalidChar, '-');
            }

            var resolvedFileName = FileUtils.Combine(path, fileName);
            // Success depends only on the combined path being non-blank.
            return new FormatFileNameResult(resolvedFileName, !string.IsNullOrWhiteSpace(resolvedFileName), false);
        }

        /// <summary>
        /// Maps WebM to .webm and Trp to .trp; any other type falls back to .dat. Used both when
        /// naming new recordings and when GetLocalSessionRecordingFiles derives the data file name
        /// from an .rfi.
        /// </summary>
        public static string GetExtensionFromRecordingType(SessionRecordingType recordingType)
        {
            string extension = ".dat";
            switch (recordingType)
            {
                case SessionRecordingType.WebM:
                    extension = ".webm";
                    break;
                case SessionRecordingType.Trp:
                    extension = ".trp";
                    break;
            }

            return extension;
        }

        /// <summary>
        /// Scans the inherited groups from the last index down to 0 and returns the first explicit
        /// choice. That is CustomPath from the group itself, or, for UseTopLevelConnection,
        /// whatever the root connection holds, returned unresolved. Groups set to Inherit or
        /// RecordingDataPath are passed over, and null entries are skipped; with no deciding group
        /// the result is RecordingDataPath.
        /// </summary>
        public static SessionRecordingDirectoryMode GetInheritedDestinationMode(Connection connection)
        {
            var rootConnection = RootConnectionManager.RootConnection;
            var connections = GroupConnectionTypeManager.GetInheritedGroups(connection, true);

            for (int i = connections.Length - 1; i > -1; i--)
            {
                var connectionToProcess = connections[i];

                if (connectionToProcess != null)
                {
                    switch (connectionToProcess.Recording.DirectoryMode)
                    {
                        case SessionRecordingDirectoryMode.CustomPath:
                            return connectionToProcess.Recording.DirectoryMode;
                        case SessionRecordingDirectoryMode.UseTopLevelConnection:
                            return rootConnection.Recording.DirectoryMode;
                    }
                }
            }

            return SessionRecordingDirectoryMode.RecordingDataPath;
        }

        /// <summary>
        /// Same scan as GetInheritedDestinationMode, applied to the file name mode. The first
        /// non-null group with one of the four concrete modes wins, UseTopLevelConnection returns
        /// the root's mode as stored, Inherit is skipped, and ConnectionNameWithDate is the default
        /// when the scan finds nothing.
        /// </summary>
        public static SessionRecordingFileNameMode GetInheritedFileNameMode(Connection connection)
        {
            var rootConnection = RootConnectionManager.RootConnection;
            var connections = GroupConnectionTypeManager.GetInheritedGroups(connection, true);

            for (int i = connections.Length - 1; i > -1; i--)
            {
                var connectionToProcess = connections[i];

                if (connectionToProcess != null)
                {
                    switch (connectionToProcess.Recording.FileNameMode)
                    {
                        case SessionRecordingFileNameMode.ConnectionLogID:
                        case SessionRecordingFileNameMode.ConnectionNameWithDate:
                        case SessionRecordingFileNameMode.ConnectionName:
                        case SessionRecordingFileNameMode.CustomPromptNameOnStart:
                            return connectionToProcess.Recording.FileNameMode;
                        case SessionRecordingFileNameMode.UseTopLevelConnection:
                            return rootConnection.Recording.FileNameMode;
                    }
                }
            }

            return SessionRecordingFileNameMode.ConnectionNameWithDate;
        }

        /// <summary>
        /// Same scan for the recording mode. Any of Enabled, Disabled, StartPrompt or
        /// ConfirmOverwritePrompt stops it, and UseTopLevelConnection returns the root's stored
        /// mode. If every group is null, Inherit or None, recording is Disabled.
        /// </summary>
        public static SessionRecordingMode GetInheritedRecordingMode(Connection connection)
        {
            var rootConnection = RootConnectionManager.RootConnection;
            var connections = GroupConnectionTypeManager.GetInheritedGroups(connection, true);

            for (int i = connections.Length - 1; i > -1; i--)
            {
                var connectionToProcess = connections[i];

                if (connectionToProcess != null)
                {
                    switch (connectionToProcess.Recording.Mode)
                    {
                        case SessionRecordingMode.Enabled:
                        case SessionRecordingMode.Disabled:
                        case SessionRecordingMode.StartPrompt:
                        case SessionRecordingMode.ConfirmOverwritePrompt:
                            return connectionToProcess.Recording.Mode;
                        case SessionRecordingMode.UseTopLevelConnection:
                            return rootConnection.Recording.Mode;
                    }
                }
            }

            return SessionRecordingMode.Disabled;
        }

        /// <summary>
        /// Same scan for the recording target: Automatic or Outside stops it, UseTopLevelConnection
        /// returns the root's stored target, and Automatic is the default.
        /// </summary>
        public static SessionRecordingTarget GetInheritedRecordingTarget(Connection connection)
        {
            var rootConnection = RootConnectionManager.RootConnection;
            var connections = GroupConnectionTypeManager.GetInheritedGroups(connection, true);

            for (int i = connections.Length - 1; i > -1; i--)
            {
                var connectionToProcess = connections[i];

                if (connectionToProcess != null)
                {
                    switch (connectionToProcess.Recording.SessionRecordingTarget)
                    {
                        case SessionRecordingTarget.Automatic:
                        case SessionRecordingTarget.Outside:
                            return connectionToProcess.Recording.SessionRecordingTarget;
                        case SessionRecordingTarget.UseTopLevelConnection:
                            return rootConnection.Recording.SessionRecordingTarget;
                    }
                }
            }

            return SessionRecordingTarget.Automatic;
        }

        /// <summary>
        /// Reads and consumes the entry saved by ResolveSessionRecordingPath for this log ID,
        /// returning "destination;localFolder" or null. A missing key gives the default pair, whose
        /// Key is null, and that is how absence is detected. A second call for the same ID returns
        /// null because the entry has been removed.
        /// </summary>
        public static string GetResolvedSessionRecordingPath(string logID)
        {
            var path = CurrentRecordingPathsList.FirstOrDefault(c => c.Key == logID);
            if (path.Key == null)
                return null;
            CurrentRecordingPathsList.RemoveAll(c => c.Key == logID);
            return path.Value;
        }

        /// <summary>
        /// True for Enabled and both prompt modes after resolving inheritance. Disabled, or any
        /// value the resolution leaves unresolved, counts as off.
        /// </summary>
        public static bool HasSessionRecordingEnabled(Connection connection)
        {
            if (connection == null)
                return false;
            var sessionRecordingMode = ResolveSessionRecordingMode(connection);
            return sessionRecordingMode == SessionRecordingMode.Enabled || sessionRecordingMode == SessionRecordingMode.StartPrompt || sessionRecordingMode == SessionRecordingMode.ConfirmOverwritePrompt;
        }

        /// <summary>
        /// Depends only on the edition check; the data source argument does not affect the result.
        /// </summary>
        public static bool IsSupported(BaseConnectionDataSource dataSource)
        {
            return RegistrationManager.IsEnterpriseEdition;
        }

        public static void Play(string connectionLogID, int itemIndex)
        {
        }

        /// <summary>
        /// Resolves the directory mode for one connection. A null connection means
        /// RecordingDataPath, UseTopLevelConnection returns the root's value directly, and
        /// CustomPath stands. Inherit or RecordingDataPath defer to the group scan, so a group's
        /// CustomPath can override a connection's own RecordingDataPath.
        /// </summary>
        public static SessionRecordingDirectoryMode ResolveSessionRecordingDestinationMode(Connection connection)
        {
            if (connection == null)
                return SessionRecordingDirectoryMode.RecordingDataPath;

            var directoryMode = connection.Recording.DirectoryMode;
            var rootConnection = RootConnectionManager.RootConnection;
            switch (directoryMode)
            {
                case SessionRecordingDirectoryMode.UseTopLevelConnection:
                    return rootConnection.Recording.DirectoryMode;
                case SessionRecordingDirectoryMode.Inherit:
                case SessionRecordingDirectoryMode.RecordingDataPath:
                    return GetInheritedDestinationMode(connection);
                case SessionRecordingDirectoryMode.CustomPath:
                    return directoryMode;
            }

            return SessionRecordingDirectoryMode.RecordingDataPath;
        }

        /// <summary>
        /// Resolves the file name mode: null gives ConnectionNameWithDate, UseTopLevelConnection
        /// reads the root, Inherit scans the groups, and the four concrete modes are kept. A
        /// concrete mode set on the connection is returned without consulting any group.
        /// </summary>
        public static SessionRecordingFileNameMode ResolveSessionRecordingFileNameMode(Connection connection)
        {
            if (connection == null)
                return SessionRecordingFileNameMode.ConnectionNameWithDate;

            var fileNameMode = connection.Recording.FileNameMode;
            var rootConnection = RootConnectionManager.RootConnection;
            switch (fileNameMode)
            {
                case SessionRecordingFileNameMode.UseTopLevelConnection:
                    return rootConnection.Recording.FileNameMode;
                case SessionRecordingFileNameMode.Inherit:
                    return GetInheritedFileNameMode(connection);
                case SessionRecordingFileNameMode.ConnectionLogID:
                case SessionRecordingFileNameMode.ConnectionNameWithDate:
                case SessionRecordingFileNameMode.ConnectionName:
                case SessionRecordingFileNameMode.CustomPromptNameOnStart:
                    return fileNameMode;
            }

            return SessionRecordingFileNameMode.ConnectionNameWithDate;
        }

        /// <summary>
        /// Resolves the recording mode. None is handled like Inherit and scans the groups, while a
        /// null connection or an unlisted value yields Disabled.
        /// </summary>
        public static SessionRecordingMode ResolveSessionRecordingMode(Connection connection)
        {
            if (connection == null)
                return SessionRecordingMode.Disabled;

            var recordingMode = connection.Recording.Mode;
            var rootConnection = RootConnectionManager.RootConnection;

            switch (recordingMode)
            {
                case SessionRecordingMode.UseTopLevelConnection:
                    return rootConnection.Recording.Mode;
                case SessionRecordingMode.Inherit:
                case SessionRecordingMode.None:
                    return GetInheritedRecordingMode(connection);
                case SessionRecordingMode.Enabled:
                case SessionRecordingMode.Disabled:
                case SessionRecordingMode.StartPrompt:
                case SessionRecordingMode.ConfirmOverwritePrompt:
                    return recordingMode;
            }

            return SessionRecordingMode.Disabled;
        }

        /// <summary>
        /// Chooses the destination folder for a starting recording and stores it with localFile
        /// under logID for Save to pick up. It reads the connection's own directory mode directly,
        /// not through ResolveSessionRecordingDestinationMode. It falls back to the first recording
        /// data directory when no non-empty destination results. An unknown connection ID, or no
        /// destination and no data directory, stores nothing, and Save then reports the empty-path
        /// error.
        /// </summary>
        public static void ResolveSessionRecordingPath(String connectionID, String logID, String localFile)
        {
            var connection = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionID);
            if (connection == null)
                return;

            string targetPath = string.Empty;

            switch (connection.Recording.DirectoryMode)
            {
                // Only a root CustomPath with a non-empty Destination yields a path. Any other
                // root setting leaves targetPath empty and drops through to the data directory
                // fallback.
                case SessionRecordingDirectoryMode.UseTopLevelConnection:
                    var rootConnection = RootConnectionManager.RootConnection;
                    if (rootConnection.Recording.DirectoryMode == SessionRecordingDirectoryMode.CustomPath)
                        if (!String.IsNullOrEmpty(rootConnection.Recording.Destination))
                            targetPath = rootConnection.Recording.Destination;
                    break;
                case SessionRecordingDirectoryMode.Inherit:
                case SessionRecordingDirectoryMode.RecordingDataPath:
                    var found = false;
                    // Groups are scanned from the last element back. RecordingDataPath continues
                    // the scan, and so does any unlisted mode such as Inherit, since found stays
                    // false. CustomPath takes that group's Destination even when it is empty,
                    // UseTopLevelConnection takes the root's custom destination if one is set, and
                    // both stop the scan.
                    foreach (var connectionToProcess in GroupConnectionTypeManager.GetInheritedGroups(connection, true).AsEnumerable().Reverse())
                    {
                        if (connectionToProcess != null)
                        {
                            switch (connectionToProcess.Recording.DirectoryMode)
                            {
                                case SessionRecordingDirectoryMode.RecordingDataPath:
                                    continue;
                                case SessionRecordingDirectoryMode.CustomPath:
                                    targetPath = connectionToProcess.Recording.Destination;
                                    found = true;
                                    break;
                                case SessionRecordingDirectoryMode.UseTopLevelConnection:
                                    var rootConnection2 = RootConnectionManager.RootConnection;
                                    if (rootConnection2.Recording.DirectoryMode == SessionRecordingDirectoryMode.CustomPath)
                                        if (!String.IsNullOrEmpty(rootConnection2.Recording.Destination))
                                            targetPath = rootConnection2.Recording.Destination;
                                    found = true;
                                    break;
                            }

                            // The break inside the switch only leaves the switch, so this second
                            // break is what ends the foreach.
                            if (found)
                                break;
                        }
                    }
                    break;
                case SessionRecordingDirectoryMode.CustomPath:
                    if (!String.IsNullOrEmpty(connection.Recording.Destination))
                        targetPath = connection.Recording.Destination;
                    break;
            }

            // When every branch leaves targetPath empty, this block is skipped and the fallback
            // below runs. Otherwise variables are expanded and invalid path characters become '_';
            // if expansion empties the path, it also falls back.
            if (!String.IsNullOrEmpty(targetPath))
            {
                targetPath = VariableManager.ReplaceVariables(targetPath, connection);
                if (!String.IsNullOrEmpty(targetPath))
                {
                    foreach (char invalidChar in Path.GetInvalidPathChars())
                        targetPath = targetPath.Replace(invalidChar, '_');
                }

                if (!String.IsNullOrEmpty(targetPath))
                {
                    // Removing first keeps one entry per log ID. The value joins the two paths
                    // with ';', and Save splits on that character and requires exactly two
                    // non-empty parts, so a ';' inside either path, or an empty localFile, makes
                    // that Save fail.
                    CurrentRecordingPathsList.RemoveAll(c => c.Key == logID);
                    CurrentRecordingPathsList.Add(new KeyValuePair<string, string>(logID, targetPath + ";" + localFile));
                    return;
                }
            }

            var path = string.Empty;
            // Fallback: the first configured recording data directory. If there is none, path
            // stays empty and nothing is stored for logID.
            var paths = FileService.RecordingDataDirectories.ToArray();
            if (!ArrayUtils.IsNullOrEmpty(paths))
                path = paths[0];

            if (!String.IsNullOrEmpty(path))
            {
                CurrentRecordingPathsList.RemoveAll(c => c.Key == logID);
                CurrentRecordingPathsList.Add(new KeyValuePair<string, string>(logID, path + ";" + localFile));
            }
        }

        /// <summary>
        /// Resolves the target the same way as the recording mode. None behaves as Inherit,
        /// UseTopLevelConnection reads the root, and Automatic and Outside stand; a null connection
        /// or an unlisted value gives Automatic.
        /// </summary>
        public static SessionRecordingTarget ResolveSessionRecordingTarget(Connection connection)
        {
            if (connection == null)
                return SessionRecordingTarget.Automatic;

            var recordingTarget = connection.Recording.SessionRecordingTarget;
            var rootConnection = RootConnectionManager.RootConnection;
            switch (recordingTarget)
            {
                case SessionRecordingTarget.UseTopLevelConnection:
                    return rootConnection.Recording.SessionRecordingTarget;
                case SessionRecordingTarget.Inherit:
                case SessionRecordingTarget.None:
                    return GetInheritedRecordingTarget(connection);
                case SessionRecordingTarget.Automatic:
                case SessionRecordingTarget.Outside:
                    return recordingTarget;
            }

            return SessionRecordingTarget.Automatic;
        }

        /// <summary>
        /// Only SSH Telnet and SSH shell connections can record as Trp, and only when the data
        /// source setting asks for Trp; every other case is WebM. Example: an SSHShell connection
        /// with the setting WebM still gets WebM.
        /// </summary>
        public static SessionRecordingType ResolveSessionRecordingType(Connection connection)
        {
            if (connection.ConnectionType == ConnectionType.SSHTelnet || connection.ConnectionType == ConnectionType.SSHShell)
                if (ConnectionManager.DataSourceSettings.SSHSessionRecordingType == SessionRecordingType.Trp)
                    return SessionRecordingType.Trp;

            return SessionRecordingType.WebM;
        }

        /// <summary>
        /// Moves every finished local recording for a connection log into its destination. The
        /// entry stored by ResolveSessionRecordingPath is consumed and split into destination and
        /// local folder. Each .rfi in the local folder is copied with its data file and passed to
        /// SaveSessionRecordingEntry, and then its local files are deleted. The local folder itself
        /// is removed only when every recording succeeded; otherwise the failed files stay and one
        /// error message is shown.
        /// </summary>
        public static void Save(string connectionID, string repositoryID, string connectionLogID, BaseConnectionDataSource dataSource)
        {
            if (!SessionRecordingManager.IsSupported(dataSource))
                return;

            // Starts true so an empty local folder counts as success and the folder is still
            // deleted.
            bool success = true;

            var targetPath = GetResolvedSessionRecordingPath(connectionLogID);
            if (string.IsNullOrEmpty(targetPath))
            {
                LogManager.LogSilentError("Unable to save the recording, the paths are empty.", true);
                UIManager.ShowErrorMessage(MsgResources.UnableToSaveSessionRecordingPleaseCheckTheApplicationLogs);                
                return;
            }

            // RemoveEmptyEntries plus the exact count check reject both missing and extra parts.
            // Example: "D:\Rec;C:\Tmp\abc" gives two parts and passes.
            var paths = targetPath.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            if (paths.Length != 2)
            {
                LogManager.LogSilentError("Unable to save the recording, wrong path length.", true);
                UIManager.ShowErrorMessage(MsgResources.UnableToSaveSessionRecordingPleaseCheckTheApplicationLogs);
                return;
            }

            var sessionRecordingPath = paths[0];
            var localPath = paths[1];

            // A failure on one recording does not stop the loop. The others are still processed,
            // and each one that succeeds has its local files deleted right away.
            foreach (var info in GetLocalSessionRecordingFiles(localPath))
            {
                var documentData = SaveSessionRecordingDocument(info, SessionRecordingStorageType.Default, sessionRecordingPath);
                if (documentData.Result)
                {
                    if (SaveSessionRecordingEntry(info, documentData, dataSource))
                    {
                        DeleteLocalSessionRecordingInfo(info);
                    }
                    else
                    {
                        LogManager.LogSilentError("Unable to save recording: SaveSessionRecordingEntry returned false.", true);
                        success = false;
                    }
                }
                else
                {
                    LogManager.LogSilentError("Unable to save recording: sessionRecordingDocumentData result is false.", true);
                    success = false;
                }
            }

            if (success)
            {
                // Recursive delete of the whole local folder, so any other files left in it are
                // removed too; this runs only when no recording failed.
                FileUtils.DeleteDirectory(localPath, true);
            }
            else
            {
                UIManager.ShowErrorMessage(MsgResources.UnableToSaveSessionRecordingPleaseCheckTheApplicationLogs);
            }
        }

        /// <summary>
        /// Applies one connection's own file name mode without following inheritance.
        /// originalConnectionName is passed separately because connection may be a group or the
        /// root, while the name must come from the connection being recorded. Returns null when the
        /// prompt gives a blank name and for modes not listed, such as UseTopLevelConnection.
        /// </summary>
        private static string FormatFileNameNoInherit(Connection connection, string extension, string connectionLogID, string originalConnectionName)
        {
            string fileName = null;

            switch (connection.Recording.FileNameMode)
            {
                case SessionRecordingFileNameMode.Inherit:
                case SessionRecordingFileNameMode.ConnectionNameWithDate:
                    fileName = originalConnectionName + "_" + DateTime.UtcNow.ToString("s").Replace(":", "-") + extension;
                    break;
                case SessionRecordingFileNameMode.ConnectionName:
                    fileName = originalConnectionName + extension;
                    break;
                case SessionRecordingFileNameMode.CustomPromptNameOnStart:
                    // With CustomPromptForName the user is asked, and CustomFileName is offered to
                    // the prompt; otherwise CustomFileName is used directly.
                    if (connection.Recording.CustomPromptForName)
                    {
                        var name = UIService.ShowRecordingFileNamePrompt(connection.Recording.CustomFileName);
                        if (string.IsNullOrWhiteSpace(name))
                            return null;
                        else
                            fileName = name + extension;
                    }
                    else
                    {
                        fileName = connection.Recording.CustomFileName + extension;
                    }
                    break;
                case SessionRecordingFileNameMode.ConnectionLogID:
                    // Example: log ID abc with WebM gives abc.webm.
                    fileName = connectionLogID + extension;
                    break;
            }

            return fileName;
        }

        /// <summary>
        /// Loads every .rfi in the local folder and attaches the local paths that later steps use.
        /// LocalInfoFileName is the .rfi itself, and LocalDataFileName swaps its extension for the
        /// one matching RecordingType, mirroring how CreateRecordingInfo named the sidecar. A
        /// missing folder gives an empty array.
        /// </summary>
        private static SessionRecordingInfo[] GetLocalSessionRecordingFiles(string localPath)
        {
            if (!Directory.Exists(localPath))
            {
                LogManager.LogDebug("GetLocalSessionRecordingFiles: Path doesn't exist.", DebugLevel.Info);
                return new SessionRecordingInfo[0];
            }

            string[] files = Directory.GetFiles(localPath, "*.rfi");
            List<SessionRecordingInfo> list = new List<SessionRecordingInfo>();

            foreach (string file in files)
            {
                SessionRecordingInfo info = SerializationManager.LoadObjectFromFile<SessionRecordingInfo>(file);
                // An .rfi that does not load is deleted on the spot, with delete errors only
                // logged. It is left out of the returned list, so it does not affect Save's
                // success flag.
                if (info == null)
                {
                    // Delete corrupted recording files.
                    try
                    {
                        System.IO.File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                    continue;
                }

                info.SetAttribute("LocalInfoFileName", file);
                info.SetAttribute("LocalDataFileName", Path.ChangeExtension(file, GetExtensionFromRecordingType(info.RecordingType)));

                list.Add(info);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Stores one recording's files according to the storage type. Default is replaced by the
        /// data source setting, and if that is also Default, ExcludedFilePath is used. Only
        /// ExcludedFilePath can succeed here; Database and any other type return a false result,
        /// which Save logs as a failure.
        /// </summary>
        private static SessionRecordingDocumentData SaveSessionRecordingDocument(SessionRecordingInfo info, SessionRecordingStorageType storageType, string sessionRecordingPath)
        {
            if (storageType == SessionRecordingStorageType.Default)
            {
                storageType = ConnectionManager.DataSourceSettings.RecordingStorageType;

                if (storageType == SessionRecordingStorageType.Default)
                    storageType = SessionRecordingStorageType.ExcludedFilePath;
            }

            switch (storageType)
            {
                case SessionRecordingStorageType.Database:
                    return new SessionRecordingDocumentData(false);
                case SessionRecordingStorageType.ExcludedFilePath:
                    {
                        string fileName = string.Empty;
                        // An empty destination is logged and reported as a failure before any file
                        // is touched.
                        string targetPath = sessionRecordingPath;

                        if (string.IsNullOrEmpty(targetPath))
                        {
                            LogManager.LogSilentError("Unable to save the recording, the path is empty.", true);
                            return new SessionRecordingDocumentData(false);
                        }

                        try
                        {
                            FileUtils.CreateDirectory(targetPath);

                            var fileNameData = info.GetAttribute("LocalDataFileName");
                            fileName = Path.GetFileNameWithoutExtension(fileNameData);
                            var dataExt = Path.GetExtension(fileNameData);

                            var dataDestinationPath = FileUtils.Combine(targetPath, Path.GetFileName(fileNameData));

                            var fileNameInfos = info.GetAttribute("LocalInfoFileName");
                            var infoExt = Path.GetExtension(fileNameInfos);
                            var infosDestinationPath = FileUtils.Combine(targetPath, Path.GetFileName(fileNameInfos));

                            // Picks names that are free in the destination for both files
                            // together. Example: if abc.webm or abc.rfi already exists, it tries
                            // abc_(1).webm with abc_(1).rfi, then abc_(2), and so on until neither
                            // exists, so the pair keeps a shared base name.
                            int i = 1;
                            while (File.Exists(dataDestinationPath) || File.Exists(infosDestinationPath))
                            {
                                var newDataName = String.Format("{0}_({1})", fileName, i++);
                                dataDestinationPath = Path.Combine(targetPath, newDataName + dataExt);
                                infosDestinationPath = Path.Combine(targetPath, newDataName + infoExt);
                            }

                            // Files are copied, not moved. The local originals are deleted later
                            // by DeleteLocalSessionRecordingInfo, and only after
                            // SaveSessionRecordingEntry succeeds. A null file name raises an
                            // exception, which the catch below turns into a failed result.
                            File.Copy(fileNameData ?? throw new InvalidOperationException(), dataDestinationPath);
                            File.Copy(fileNameInfos ?? throw new InvalidOperationException(), infosDestinationPath);

                            // Opening the folder happens only after both copies succeed, and it
                            // opens the data file's folder, which is the destination.
                            if (OptionManager.Options.AutomaticallyOpenFileLocationAfterSessionRecording)
                            {
                                var pathFolder = Path.GetDirectoryName(dataDestinationPath);
                                if (pathFolder != null)
                                {
                                    Process.Start(pathFolder);
                                }
                            }
                            return new SessionRecordingDocumentData(true) { StorageType = SessionRecordingStorageType.ExcludedFilePath };
                        }
                        catch (Exception ex)
                        {
                            // Exceptions are logged silently and the method then returns a false
                            // result.
                            LogManager.LogSilentError(ex, true);
                        }
                    }
                    return new SessionRecordingDocumentData(false);
                default:
                    return new SessionRecordingDocumentData(false);
            }
        }

        /// <summary>
        /// For ExcludedFilePath storage it returns true without calling the data source log. For
        /// other types, the info is rebuilt with a StorageType attribute holding the enum's integer
        /// value and passed to dataSource.Log.SaveRecording. A null data source is always false,
        /// even for file storage, since that check runs first.
        /// </summary>
        private static bool SaveSessionRecordingEntry(SessionRecordingInfo info, SessionRecordingDocumentData documentData, BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return false;

            if (documentData.StorageType == SessionRecordingStorageType.ExcludedFilePath)
                return true;

            var clone = new SessionRecordingInfo(info);
            clone.SetAttribute("StorageType", ((int)documentData.StorageType).ToString());

            return dataSource.Log.SaveRecording(clone);
        }

        /// <summary>
        /// Deletes the local .rfi and data file of one stored recording. Missing files are skipped
        /// and errors are only logged at debug level, so Save's success flag is unaffected.
        /// </summary>
        private static void DeleteLocalSessionRecordingInfo(SessionRecordingInfo info)
        {
            if (info == null)
                return;

            try
            {
                var path = info.GetAttribute("LocalInfoFileName");
                if (File.Exists(path))
                    File.Delete(path);
                path = info.GetAttribute("LocalDataFileName");
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Result of storing one recording. Result tells Save whether to continue with
        /// SaveSessionRecordingEntry, and StorageType tells that method whether a log entry is
        /// needed; only the successful file storage path sets StorageType explicitly.
        /// </summary>
        public class SessionRecordingDocumentData
        {
            public SessionRecordingDocumentData(bool result)
            {
                Result = result;
            }

            public bool Result { get; set; }

            public string StorageSettings { get; set; }

            public SessionRecordingStorageType StorageType { get; set; }
        }
    }
}
