/*
 * Turns the instances reported by an AWS EC2 account into connection entries and works out how a
 * synchronizer entry's local copies must change. Sync calls CreateConnections, which calls
 * ImportFromEC2 to fetch instances and build one connection each through GetConnectionFromInstance
 * and GetOptionValue, then may add group entries for missing folders. Sync compares that set,
 * through AlreadyExists, with entries earlier imported from the same source and with all existing
 * entries, and reports new, deleted, expired and moved lists as one action. A per-thread failure
 * flag set during import stops a failed import from removing, expiring or moving entries.
 */
using Amazon;
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Aws;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using AwsManager = Daldevel.RemoteDesktopManager.Business.Aws.AwsManager;
using CG = Daldevel.RemoteDesktopManager.Managers.SvgNames;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class EC2SyncDescriptor : SyncTypeDescriptor
    {
        /// <summary>
        /// Prefix for the debug log lines written during a sync, formatted as prefix::step.
        /// </summary>
        private const string Debugheader = "EC2SyncDescriptor.Sync";

        /// <summary>
        /// Set by ImportFromEC2 and read by Sync after CreateConnections on the same thread; being
        /// per-thread, syncs running on other threads don't see each other's result.
        /// </summary>
        [ThreadStatic]
        private static bool importFailed;

        /// <summary>
        /// Registers the descriptor under the EC2 synchronizer type, with its display name resource
        /// and the sync icon.
        /// </summary>
        public EC2SyncDescriptor()
            : base(BusinessResources.SyncConnectionType_EC2, SyncConnectionType.EC2, CG.Sync)
        { }

        /// <summary>
        /// Builds AWS credentials from the synchronizer entry: Sync.Region is matched to an
        /// endpoint by display name, Sync.UserName is used as the access key ID and Sync.Password
        /// as the secret key. An unknown region name gives a null endpoint.
        /// </summary>
        public AwsManager.AwsApiCallInfo GetAwsApiCallInfo(Connection connection)
        {
            return new AwsManager.AwsApiCallInfo { Endpoint = RegionEndPointFromString(connection.Sync.Region), AccessKeyId = connection.Sync.UserName, SecretAccessKey = connection.Sync.Password };
        }

        /// <summary>
        /// Appends one connection per returned instance to connections; the list passed by
        /// CreateConnections is filled in place, while a null argument gets a local list the caller
        /// never sees. Exceptions are logged, mark the import failed and, unless the entry is
        /// silent, show a generic error instead of propagating.
        /// </summary>
        public void ImportFromEC2(Connection connection, List<Connection> connections)
        {
            // Reset first so a failure from an earlier run on this thread cannot block the
            // mismatch passes of this one.
            importFailed = false;
            try
            {
                if (connections == null)
                {
                    connections = new List<Connection>();
                }

                AwsManager.AwsErrorInfo awsErrorInfo;

                var list = AwsManager.GetRunningInstancesWrapped(GetAwsApiCallInfo(connection), out awsErrorInfo);
                // The returned error marks the import failed, but whatever list came back is still
                // processed.
                if (awsErrorInfo != null && !string.IsNullOrEmpty(awsErrorInfo.ErrorCode))
                {
                    // Sync reads this to skip the delete, expire and move passes.
                    importFailed = true;
                    LogManager.LogSilentError(awsErrorInfo.ErrorCode + ": " + awsErrorInfo.Message);
                    // Silent entries only log; others also show the server's message.
                    if (!connection.Sync.IsSilent)
                    {
                        UIService.ShowMessage(MsgResources.TheServerReturnedAnError, awsErrorInfo.Message);
                    }
                }

                foreach (var m in list)
                {
                    var con = GetConnectionFromInstance(m, connection.Sync);
                    // Instances that yield no connection or a connection with a blank name are
                    // dropped.
                    if (con != null && !string.IsNullOrWhiteSpace(con.Name))
                    {
                        // Tagging with the synchronizer's ID is what lets
                        // GetConnectionsFromCreationSource find these entries in a later sync.
                        con.CreationSource = connection.ID.ToString();
                        connections.Add(con);
                    }
                }
            }
            catch (Exception e)
            {
                importFailed = true;
                LogManager.LogSilentError(e);

                if (!connection.Sync.IsSilent)
                {
                    UIService.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog, false);
                }
            }
        }

        /// <summary>
        /// Always returns true and completes the task on result, even after a failed import; the
        /// failure only suppresses the mismatch passes, so such a run can still add new entries but
        /// never removes, expires or moves old ones.
        /// </summary>
        public override bool Sync(SyncConnectionResult result, Connection connection)
        {
            LogManager.LogDebug(string.Format("{0}::{1}", Debugheader, "enter"), DebugLevel.Info);

            // Must run before importFailed is read below, since the import inside it sets the
            // flag.
            Connection[] newAndUpdatedConnections = CreateConnections(connection);

            var connectionsToDelete = new List<Connection>();
            var connectionsToMakeExpired = new List<Connection>();
            var connectionsToMove = new List<Connection>();

            // Only one of the three mismatch passes runs, picked by EntryMismatchAction. Each
            // takes the entries tagged with this synchronizer's ID and keeps those with no match
            // among the freshly built connections. Example: if instances A and B were imported
            // before and only A comes back now, B's entry lands in the list for the chosen action.
            if (!importFailed && connection.Sync.EntryMismatchAction == SyncActionEntryMismatch.Remove)
            {
                LogManager.LogDebug(string.Format("{0}::{1}", Debugheader, "Getting connections to delete"), DebugLevel.Info);
                foreach (var localConnection in GetConnectionsFromCreationSource(connection.ID.ToString()))
                {
                    if (!AlreadyExists(connection.Sync, localConnection, newAndUpdatedConnections))
                    {
                        LogManager.LogDebug(string.Format("{0}::{1}", Debugheader, "Deleting connection due to no match: " + localConnection.Name), DebugLevel.Info);
                        connectionsToDelete.Add(localConnection);
                    }
                }
            }

            if (!importFailed && connection.Sync.EntryMismatchAction == SyncActionEntryMismatch.MakeExpired)
            {
                LogManager.LogDebug(string.Format("{0}::{1}", Debugheader, "Getting connections to make expired"), DebugLevel.Info);
                foreach (var localConnection in GetConnectionsFromCreationSource(connection.ID.ToString()))
                {
                    if (!AlreadyExists(connection.Sync, localConnection, newAndUpdatedConnections))
                    {
                        LogManager.LogDebug(string.Format("{0}::{1}", Debugheader, "Making connection expired due to no match: " + localConnection.Name), DebugLevel.Info);
                        connectionsToMakeExpired.Add(localConnection);
                    }
                }
            }

            if (!importFailed && connection.Sync.EntryMismatchAction == SyncActionEntryMismatch.Move)
            {
                LogManager.LogDebug(string.Format("{0}::{1}", Debugheader, "Getting connections to move"), DebugLevel.Info);
                foreach (var localConnection in GetConnectionsFromCreationSource(connection.ID.ToString()))
                {
                    if (!AlreadyExists(connection.Sync, localConnection, newAndUpdatedConnections))
                    {
                        LogManager.LogDebug(string.Format("{0}::{1}", Debugheader, "Moving connection due to no match: " + localConnection.Name), DebugLevel.Info);
                        connectionsToMove.Add(localConnection);
                    }
                }
            }

            var newConnections = new List<Connection>();

            // Private synchronizer entries are compared with the private connection list, others
            // with the current UI engine's list.
            var relatedConnections = connection.IsPrivate ? PrivateConnectionService.ConnectionWithSubConnections : EngineCurrencyManager.CurrentUIEngine.ConnectionWithSubConnections;

            // Only built connections with no existing match are reported as new; matches are
            // neither added again nor reported as updated, since the update array passed below is
            // empty.
            foreach (Connection newConnection in newAndUpdatedConnections)
            {
                if (!AlreadyExists(connection.Sync, newConnection, relatedConnections))
                {
                    newConnections.Add(newConnection);
                }
            }

            result.CompleteTask(new SyncConnectionAction(connection, newConnections.ToArray(), connectionsToDelete.ToArray(), connectionsToMakeExpired.ToArray(), connectionsToMove.ToArray(), new Connection[]{}));

            return true;
        }

        /// <summary>
        /// A match needs the same Name (case-sensitive), ConnectionType and ConnectionSubType, and
        /// the same Host ignoring case. With the RestrictToSameSubFolder check, entries whose Group
        /// differs, ignoring case, are skipped first, so one host in two folders counts as two
        /// entries. Example: Name "web", Host "HOST1" matches Name "web", Host "host1" in the same
        /// group, but not Name "Web".
        /// </summary>
        private bool AlreadyExists(SyncConnection syncConnection, Connection connectionToCheck, Connection[] checkAgainstList)
        {
	        var adDuplicateCheck = syncConnection.DuplicateCheck;

			foreach (Connection curr in checkAgainstList)
            {
				if (adDuplicateCheck == ActiveDirectoryDuplicateCheck.RestrictToSameSubFolder && string.Compare(curr.Group, connectionToCheck.Group, StringComparison.OrdinalIgnoreCase) != 0)
				{
					continue;
				}

                if (curr.Name == connectionToCheck.Name &&
                    curr.ConnectionType == connectionToCheck.ConnectionType &&
                    curr.ConnectionSubType == connectionToCheck.ConnectionSubType &&
                    curr.Host.ToLowerInvariant() == connectionToCheck.Host.ToLowerInvariant())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the imported instance connections followed by any group entries added for
        /// folders that don't exist yet; those group entries are only added when
        /// Sync.CreateVirtualGroups is false.
        /// </summary>
        private Connection[] CreateConnections(Connection syncConnection)
        {
            var instanceConnections = new List<Connection>();

            LogManager.LogDebug(string.Format("{0}::{1}", Debugheader, "Creating connections"), DebugLevel.Info);

            ImportFromEC2(syncConnection, instanceConnections);

            if (!syncConnection.Sync.CreateVirtualGroups)
            {
                var instanceVirtualGroups = new List<Connection>();

                foreach (var con in instanceConnections)
                {
                    foreach (string conGroup in con.Groups)
                    {
                        string groupPath = string.Empty;

                        // Each backslash-separated level extends groupPath and is looked up in the
                        // data source; a level with no existing group gets a new group entry named
                        // after that level. Example for an ordinary connection in group A\B: path
                        // A is checked, then A\B.
                        foreach (string groupLevelName in conGroup.Split('\\'))
                        {
                            if (string.IsNullOrEmpty(groupPath))
                            {
                                groupPath = groupLevelName;
                            }
                            else
                            {
                                if (con.ConnectionType == Daldevel.RemoteDesktopManager.ConnectionType.Group)
                                {
                                    groupPath += "\\" + groupLevelName + "\\" + con.Name;
                                }
                                else
                                {
                                    groupPath += "\\" + groupLevelName;
                                }
                            }

                            Connection groupConnection = EngineCurrencyManager.DataSourceEngine.FindConnectionGroup(groupPath);
                            if (groupConnection == null)
                            {
                                groupConnection = TemplateService.CreateDefaultTypeTemplate(GroupConnectionType.Group, group: groupPath);
                                groupConnection.Name = groupLevelName;

                                // A missing folder reached from several instances is added only
                                // once, keyed on Group and Name.
                                if (!instanceVirtualGroups.Any(c => c.Group == groupConnection.Group && c.Name == groupConnection.Name))
                                {
                                    instanceVirtualGroups.Add(groupConnection);
                                }
                            }
                        }
                    }
                }

                instanceConnections.AddRange(instanceVirtualGroups);
            }

            return instanceConnections.ToArray();
        }

        /// <summary>
        /// Returns null when the chosen template is missing, or, without a template, when the
        /// platform is neither null nor "windows" in any case. Otherwise host, name, group and
        /// keywords are filled from the import settings.
        /// </summary>
        private Connection GetConnectionFromInstance(AwsInstance awsInstance, SyncConnection syncConnection)
        {
            Connection connection;

            if (!string.IsNullOrWhiteSpace(syncConnection.TemplateID))
            {
                connection = TemplateService.CreateFromTemplate(syncConnection.TemplateID);
                if (connection == null)
                {
                    LogManager.LogSilentError(MsgResources.UnableToFindTheSelectedTemplate);
                    return null;
                }
                // Template-based entries get port 22 and a user name from ImportUsername,
                // defaulting to ec2-user, over whatever the template set.
                connection.HostPort = 22;
                connection.HostUserName = GetOptionValue(awsInstance, syncConnection.ImportUsername, "ec2-user", syncConnection.CustomImportUsername); 
            }
            else
            {
                // Without a template, a null platform gives an SSH entry logging in as ec2-user by
                // default, and "windows" in any case keeps the RDP type chosen here.
                ConnectionType connectionType = Daldevel.RemoteDesktopManager.ConnectionType.RDPConfigured;

                switch (awsInstance.Platform)
                {
                    case "":
                        connectionType = Daldevel.RemoteDesktopManager.ConnectionType.Putty;
                        break;

                    default:
                        break;
                }
                connection = ConnectionService.CreateConnectionInstance(connectionType);

                if (awsInstance.Platform == null)
                {
                    connection.ConnectionType = Daldevel.RemoteDesktopManager.ConnectionType.Putty;
                    connection.SubMode = PuttyConnectionTypeDescriptor.SubModeSshShellIndex;
                    connection.HostPort = PuttyConnectionTypeDescriptor.SSHDefaultPort;
                    connection.HostUserName = "ec2-user";
                    connection.Putty.LoginName = GetOptionValue(awsInstance, syncConnection.ImportUsername, "ec2-user", syncConnection.CustomImportUsername);
                }
                else if (string.Compare(awsInstance.Platform, "windows", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    LogManager.LogSilentError("Received unknown platform from AWS EC2");
                    return null;
                }
            }

            if (connection == null)
            { 
                return null;
            }

            // Host defaults to the public DNS name, or the private one when the public name is
            // empty, unless ImportHost picks another field or a custom value.
            connection.Host = GetOptionValue(awsInstance, syncConnection.ImportHost, !string.IsNullOrEmpty(awsInstance.PublicDnsName) ? awsInstance.PublicDnsName : awsInstance.PrivateDnsName, syncConnection.CustomImportHost); 
            connection.Name = GetOptionValue(awsInstance, syncConnection.ImportName, awsInstance.NameOrDnsName, syncConnection.CustomImportName);
            connection.OpenEmbedded = true;
            // All entries go into the synchronizer's destination group, which is the Group that
            // AlreadyExists compares under RestrictToSameSubFolder.
            connection.Group = syncConnection.DestinationGroup;
            //Keywords
            if (syncConnection.ImportTags == AwsFieldImportSettings.Platform && awsInstance.Platform == null)
            {
                connection.MetaInformation.Keywords = "Linux";
            }
            else
            {
                // Comma-separated tags become quoted keywords: "web, prod" turns into "web" "prod"
                // once the outer quotes below are added.
                string tags = GetOptionValue(awsInstance, syncConnection.ImportTags, awsInstance.Tags, !string.IsNullOrWhiteSpace(syncConnection.CustomImportTags) ? syncConnection.CustomImportTags : string.Empty).Replace(", ", "\" \"");
                if (!string.IsNullOrWhiteSpace(tags))
                {
                    connection.MetaInformation.Keywords = "\"" + tags + "\"";
                }
            }

            // Fallback if no user name was set.
            if (string.IsNullOrWhiteSpace(connection.HostUserName))
            {
                // If ImportUsername names no field, the empty default leaves the user name blank.
                connection.HostUserName = GetOptionValue(awsInstance, syncConnection.ImportUsername, string.Empty, syncConnection.CustomImportUsername); 
            }

            return connection;
        }

        /// <summary>
        /// Maps an import setting to the matching instance field; Custom expands AWS variables in
        /// customValue through AwsManager, and any setting without a case returns defaultValue.
        /// </summary>
        private string GetOptionValue(AwsInstance awsInstance, AwsFieldImportSettings property, string defaultValue, string customValue)
        {
            switch (property)
            {
                case AwsFieldImportSettings.Name:
                    return awsInstance.Name;
                case AwsFieldImportSettings.InstanceId:
                    return awsInstance.InstanceId;
                case AwsFieldImportSettings.Platform:
                    return awsInstance.Platform;
                case AwsFieldImportSettings.InstanceType:
                    return awsInstance.InstanceType;
                case AwsFieldImportSettings.State:
                    return awsInstance.StateName;
                case AwsFieldImportSettings.GroupId:
                    return awsInstance.GroupId;
                case AwsFieldImportSettings.KeyName:
                    return awsInstance.KeyName;
                case AwsFieldImportSettings.PublicDNS:
                    return awsInstance.PublicDnsName;
                case AwsFieldImportSettings.PrivateDNS:
                    return awsInstance.PrivateDnsName;
                case AwsFieldImportSettings.PublicIP:
                    return awsInstance.IpAddress;
                case AwsFieldImportSettings.PrivateIP:
                    return awsInstance.PrivateIpAddress;
                case AwsFieldImportSettings.Tags:
                    return awsInstance.Tags;
                case AwsFieldImportSettings.Custom:
                    return AwsManager.ResolveAWSVariables(awsInstance, customValue);
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        /// Returns the endpoint whose DisplayName equals regionName exactly, case included, or null
        /// when none matches.
        /// </summary>
        private RegionEndpoint RegionEndPointFromString(string regionName)
        {
            foreach (RegionEndpoint region in RegionEndpoint.EnumerableAllRegions)
            {
                if (region.DisplayName == regionName)
                {
                    return region;
                }
            }
            return null;
        }
    }
}
