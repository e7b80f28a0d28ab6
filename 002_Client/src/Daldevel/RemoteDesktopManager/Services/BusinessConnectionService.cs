/*
 * Implements IBusinessConnectionService as a facade over the static connection managers. Most
 * members forward one call to ConnectionTypeManager or a related manager and return its result
 * unchanged. The class holds no state, so its properties read the managers each time. Its own
 * logic covers a few cases. It special-cases one repository id, turns an unresolved host into an
 * empty string, and guards null connections. Its largest task is resolving session-recording file
 * names: it walks inherited group settings with a root fallback, and it prepares the per-session
 * recording directory.
 */
using System;
using System.Linq;
using System.Net;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Services
{
    class BusinessConnectionService : IBusinessConnectionService
    {
        /// <summary>
        /// These are expression-bodied, so each read returns what the manager holds at that moment
        /// rather than a value captured when the service was created.
        /// </summary>
        public Connection[] Connections => ConnectionManager.Connections;
        public String[] ConnectionStringManagerUserIdParamNames => ConnectionStringManager.UserIdParamNames;
        public String[] ConnectionStringPasswordParamNames => ConnectionStringManager.PasswordParamNames;

        public void AfterClose(ConnectionResult connectionResult)
        {
            ConnectionTypeManager.AfterClose(connectionResult);
        }

        public void AfterConnect(Connection connection)
        {
            ConnectionTypeManager.AfterConnect(connection);
        }

        /// <summary>
        /// Both overloads read EngineCurrencyManager.DataSourceEngine at each call, so the lookup
        /// runs against whichever engine is current at that time.
        /// </summary>
        public Connection FindConnection(Guid? id)
        {
            return EngineCurrencyManager.DataSourceEngine.FindConnection(id);
        }

        public Connection FindConnection(String id)
        {
            return EngineCurrencyManager.DataSourceEngine.FindConnection(id);
        }

        public IVPNTypeDescriptor FindVPNTypeDescriptor(VPNApplication application, String applicationSubType)
        {
            return VPNManager.Find(application, applicationSubType);
        }

        public ConnectionStatusBehavior GetConnectionStatusBehavior(Connection connection)
        {
            return ConnectionStatusManager.GetConnectionStatusBehavior(connection);
        }

        public String GetConnectionStatusText(String status)
        {
            return ConnectionStatusManager.GetConnectionStatusText(status);
        }

        public DataConnectionString GetConnectionString(Connection connection, Boolean resolving = true)
        {
            return ConnectionTypeManager.GetConnectionString(connection, resolving);
        }

        public CredentialInfo GetCredentialResolved(Connection connection, String credentialConnectionID, CredentialRepositoryDestination destination)
        {
            return CredentialTypeManager.GetCredentialResolved(connection, credentialConnectionID, destination);
        }

        public String GetDefaultOS(ConnectionType connectionType, String connectionSubType)
        {
            return ConnectionTypeManager.GetDefaultOS(connectionType, connectionSubType);
        }

        public Int32 GetDefaultPort(Connection connection)
        {
            return ConnectionTypeManager.GetDefaultPort(connection);
        }

        public String GetDescriptionRtfPlain(String descriptionRtf)
        {
            return RtfHelper.ToText(descriptionRtf);
        }

        public Int32 GetDynamicPort(Connection connection)
        {
            return ConnectionTypeManager.GetDynamicPort(connection);
        }

        /// <summary>
        /// The getters below take a caller-supplied resolving flag. This one does not, and it
        /// always passes false to ConnectionTypeManager.GetHost.
        /// </summary>
        public String GetHost(Connection connection)
        {
            return ConnectionTypeManager.GetHost(connection, false);
        }

        public String GetHostDomain(Connection connection, Boolean resolving = true)
        {
            return ConnectionTypeManager.GetHostDomain(connection, resolving);
        }

        public String GetHostExtended(Connection connection)
        {
            return ConnectionTypeManager.GetHostExtended(connection);
        }

        public String GetHostFull(Connection connection)
        {
            return ConnectionTypeManager.GetHostFull(connection);
        }

        public Boolean GetHostHasPromptForCredentials(Connection connection)
        {
            return ConnectionTypeManager.GetHostHasPromptForCredentials(connection);
        }

        public String GetHostPassword(Connection connection, Boolean resolving = true)
        {
            return ConnectionTypeManager.GetHostPassword(connection, resolving);
        }

        public Int32 GetHostPort(Connection connection)
        {
            return ConnectionTypeManager.GetHostPort(connection);
        }

        public String GetHostUrl(Connection connection)
        {
            return ConnectionTypeManager.GetHostUrl(connection);
        }

        public String GetHostUrlMain(Connection connection)
        {
            return ConnectionTypeManager.GetHostUrlMain(connection);
        }

        public String GetHostUserName(Connection connection, Boolean resolving = true)
        {
            return ConnectionTypeManager.GetHostUserName(connection, resolving);
        }

        public String GetHostWithPort(Connection connection)
        {
            return ConnectionTypeManager.GetHostWithPort(connection);
        }

        public String[] GetMultiGroups(String groupName)
        {
            return GroupConnectionTypeManager.GetMultiGroups(groupName);
        }

        public ConnectionSettingOverrideMode? GetOverrideMode(Connection connection)
        {
            return ConnectionOverrideManager.GetOverrideMode(connection);
        }

        public String GetParameterValue(Connection connection)
        {
            return ConnectionTypeManager.GetParameterValue(connection);
        }

        public String GetPortLabel(Connection connection)
        {
            // The label is the port number from GetHostPort turned into text with Int32.ToString
            // under the current culture. For example, 3389 becomes "3389".
            return ConnectionTypeManager.GetHostPort(connection).ToString();
        }

        public DataPrivateKey GetPrivateKey(Connection connection, Boolean resolving = true)
        {
            return ConnectionTypeManager.GetPrivateKey(connection, resolving);
        }

        public String GetRepositoryName(String repositoryId)
        {
            // One fixed repository id is answered with the UIResources.gbPrivateVault text and
            // never reaches RepositoryManager. The test is an exact, case-sensitive string
            // comparison, so the same id written in lower case falls through to RepositoryManager.
            if (repositoryId == "B9107443-6A28-4410-A13F-A8845E12431A")
                return UIResources.gbPrivateVault;

            return RepositoryManager.GetRepositoryName(repositoryId);
        }

        public String GetTypeName(Connection connection)
        {
            return ConnectionTypeManager.GetTypeName(connection);
        }

        public Boolean? IsCrossDepartment(String groupName)
        {
            return GroupConnectionTypeManager.IsCrossDepartment(groupName);
        }

        public Boolean IsDefaultStatus(String status)
        {
            return ConnectionStatusManager.IsDefault(status);
        }

        public Boolean IsLocalFavorite(Connection connection)
        {
            return FavoriteManager.IsLocalFavorite(connection);
        }

        public Boolean IsSharedFavorite(Connection connection)
        {
            return FavoriteManager.IsSharedFavorite(connection);
        }

        public void PrepareSessionToolCredentials(Connection connection, String originalConnectionID = "")
        {
            SessionToolManager.PrepareCredentials(connection);
        }

        /// <summary>
        /// Returns String.Empty instead of null when PingManager gives no address, so callers only
        /// need one emptiness check.
        /// </summary>
        public String ResolveHostIP(String host)
        {
            IPAddress ip = PingManager.ResolveHostIP(host, false);

            if (ip == null)
                return String.Empty;

            return ip.ToString();
        }

        /// <summary>
        /// Works out the custom recording file name that applies to a connection, with variables
        /// already replaced. The result comes from the connection itself, from an inherited group,
        /// or from the root connection. It returns String.Empty when no custom name applies,
        /// including for a null connection.
        /// </summary>
        public String ResolveSessionRecordingCustomFileName(Connection connection)
        {
            if (connection == null)
                return String.Empty;

            // The root connection is read once up front. Both Default paths below fall back to its
            // Custom name.
            Connection root = RootConnectionManager.RootConnection;

            switch (connection.Recording.FileNameMode)
            {
                case SessionRecordingFileNameMode.Inherit:
                {
                    var inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);

                    // The inherited groups are scanned from the last index down to 0, and null
                    // entries are skipped. The first group whose mode is Custom decides the
                    // result. A Default group whose root qualifies also decides it. Groups in any
                    // other mode are passed over.
                    for (Int32 i = inheritedGroups.Length - 1; i > -1; i--)
                    {
                        Connection parent = inheritedGroups[i];

                        if (parent == null)
                            continue;

                        switch (parent.Recording.FileNameMode)
                        {
                            case SessionRecordingFileNameMode.Custom:
                                // A Custom group returns its own name. Variables are replaced with
                                // that group, not the connection, passed as the context.
                                return VariableManager.ReplaceVariables(parent.Recording.CustomFileName, parent, 0, false);
                            case SessionRecordingFileNameMode.Default:
                            {
                                if (root.Recording.FileNameMode == SessionRecordingFileNameMode.Custom && !String.IsNullOrEmpty(root.Recording.CustomFileName))
                                    return VariableManager.ReplaceVariables(root.Recording.CustomFileName, root, 0, false);
                                // This break only leaves the inner switch. When the root has no
                                // usable Custom name, the loop goes on to the next group.
                                break;
                            }
                        }
                    }

                    // Reached when no group settled the name. Control then drops to the final
                    // String.Empty.
                    break;
                }
                case SessionRecordingFileNameMode.Custom:
                {
                    // A connection set to Custom but with an empty name gets String.Empty. Its
                    // groups and the root are not consulted.
                    if (String.IsNullOrEmpty(connection.Recording.CustomFileName))
                        break;

                    return VariableManager.ReplaceVariables(connection.Recording.CustomFileName, connection, 0, false);
                }
                default:
                {
                    // The default case covers Default and any other mode. Only Default, paired
                    // with a root that is Custom and has a non-empty name, yields a name. For
                    // example, a connection in Default mode under a root set to Custom with "rec"
                    // returns "rec" with the root's variables replaced.
                    if (connection.Recording.FileNameMode == SessionRecordingFileNameMode.Default && root.Recording.FileNameMode == SessionRecordingFileNameMode.Custom && !String.IsNullOrEmpty(root.Recording.CustomFileName))
                        return VariableManager.ReplaceVariables(root.Recording.CustomFileName, root, 0, false);

                    break;
                }
            }

            return String.Empty;
        }


        /// <summary>
        /// Builds the directory for one recording session and asks SessionRecordingManager for the
        /// file name inside it. Each of the three failure paths logs the problem, shows the same
        /// error message and returns early.
        /// </summary>
        public FormatFileNameResult ResolveSessionRecordingFileName(Connection connection, String connectionLogID, SessionRecordingType recordingType, SessionRecordingMode sessionRecordingMode)
        {
            var result = new FormatFileNameResult();
            // The directories are copied into an array once, and only the first one is used for
            // the session.
            var recordingDirs = FileManager.RecordingDataDirectories.ToArray();

            if (ArrayUtils.IsNullOrEmpty(recordingDirs))
            {
                LogManager.LogDebug("StartRecording: Unable to find recording directories.");

                UIManager.ShowErrorMessage(MsgResources.UnableToStartRecording);

                // Cancellation is flagged only for StaticAndAskUser and UserDecideStart. In other
                // modes the caller gets back a result whose IsCancelled stays false.
                result.IsCancelled = sessionRecordingMode == SessionRecordingMode.StaticAndAskUser || sessionRecordingMode == SessionRecordingMode.UserDecideStart;
                return result;
            }

            // The directory is named after the log id under the first recording directory. For
            // example, "C:\Rec" combined with "42" gives "C:\Rec\42".
            var rDir = System.IO.Path.Combine(recordingDirs[0], connectionLogID);

            // Path.Combine gives an empty string when both parts are empty. That case is stopped
            // here, before a DirectoryInfo is built.
            if (String.IsNullOrWhiteSpace(rDir))
            {
                LogManager.LogDebug("StartRecording: Folder path is empty.");

                UIManager.ShowErrorMessage(MsgResources.UnableToStartRecording);

                result.IsCancelled = sessionRecordingMode == SessionRecordingMode.StaticAndAskUser || sessionRecordingMode == SessionRecordingMode.UserDecideStart;
                return result;
            }

            try
            {
                // Both the DirectoryInfo constructor and Create sit inside the try, so an invalid
                // path or a failed create takes the same error path. Create also makes any missing
                // parent directories.
                var rDirInfo = new System.IO.DirectoryInfo(rDir);

                if (!rDirInfo.Exists)
                    rDirInfo.Create();
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);

                UIManager.ShowErrorMessage(MsgResources.UnableToStartRecording);

                result.IsCancelled = sessionRecordingMode == SessionRecordingMode.StaticAndAskUser || sessionRecordingMode == SessionRecordingMode.UserDecideStart;
                return result;
            }

            // On success the locally built result is discarded, and SessionRecordingManager's
            // result is returned instead.
            return SessionRecordingManager.FormatFileName(rDir, connection, connectionLogID, recordingType);
        }

        public SessionRecordingMode ResolveSessionRecordingMode(Connection connection)
        {
            return SessionRecordingManager.ResolveSessionRecordingMode(connection);
        }

        public SessionRecordingTarget ResolveSessionRecordingTarget(Connection connection)
        {
            return SessionRecordingManager.ResolveSessionRecordingTarget(connection);
        }
        
        public void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            ConnectionTypeManager.SetConnectionString(connection, connectionString);
        }

        public void SetHost(Connection connection, String host)
        {
            ConnectionTypeManager.SetHost(connection, host);
        }

        public void SetHostDomain(Connection connection, String domain)
        {
            ConnectionTypeManager.SetHostDomain(connection, domain);
        }

        public void SetHostFull(Connection connection, String host)
        {
            ConnectionTypeManager.SetHostFull(connection, host);
        }

        public Boolean SetHostPassword(Connection connection, SecureString password)
        {
            return ConnectionTypeManager.SetHostPassword(connection, password);
        }

        public Boolean SetHostPassword(Connection connection, String password)
        {
            return ConnectionTypeManager.SetHostPassword(connection, password);
        }

        public void SetHostPort(Connection connection, Int32 port)
        {
            ConnectionTypeManager.SetHostPort(connection, port);
        }

        public void SetHostUrl(Connection connection, String value)
        {
            ConnectionTypeManager.SetHostUrl(connection, value);
        }

        public void SetHostUserName(Connection connection, String userName)
        {
            ConnectionTypeManager.SetHostUserName(connection, userName);
        }

        public void SetHostWithPort(Connection connection, String host)
        {
            ConnectionTypeManager.SetHostWithPort(connection, host);
        }

        public void SetPrivateKey(Connection connection, DataPrivateKey privateKey)
        {
            ConnectionTypeManager.SetPrivateKey(connection, privateKey);
        }

        public Int32 SortConnection(Connection x, Connection y)
        {
            return ConnectionManager.SortConnection(x, y);
        }

        public Boolean SupportSessionRecording(Connection connection)
        {
            // A null connection reports no support before its ConnectionType and ConnectionSubType
            // are read.
            if (connection == null)
                return false;

            return ConnectionTypeManager.SupportSessionRecording(connection.ConnectionType, connection.ConnectionSubType);
        }

        public String UpdateConnectionStringToNewValue(String connectionString, String[] paramNames, String newValue, ConnectionStringDataProviderType providerType)
        {
            return ConnectionStringManager.UpdateConnectionStringToNewValue(connectionString, paramNames, newValue, providerType);
        }
    }
}
