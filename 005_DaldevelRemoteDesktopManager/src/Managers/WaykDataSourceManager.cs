using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.WaykDen;
using Daldevel.WaykDen.Credentials;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;

    /// <summary>
    /// The Wayk Den data sources that are signed in, by data source ID. A Den lists the machines
    /// its agents registered, in their machine groups: each group becomes a folder and each machine
    /// a Wayk entry opened through the Den. Machines are registered by their agents, so entries
    /// are not created, changed or removed from here.
    /// </summary>
    public static class WaykDataSourceManager
    {
        private static readonly Dictionary<Guid, Credential> credentials = new Dictionary<Guid, Credential>();

        /// <summary>
        /// False when the data source's credential is not signed in.
        /// </summary>
        public static bool Connect(WaykConnectionDataSource dataSource)
        {
            var credential = dataSource?.WebAuthentication.Credential;
            if (credential == null || !credential.IsAuthenticated)
            {
                return false;
            }

            lock (credentials)
            {
                credentials[dataSource.ID] = credential;
            }

            return true;
        }

        public static void Disconnect(Guid dataSourceId)
        {
            Credential credential;
            lock (credentials)
            {
                if (!credentials.TryGetValue(dataSourceId, out credential))
                {
                    return;
                }

                credentials.Remove(dataSourceId);
            }

            credential.Uninit();
        }

        public static Connection[] GetConnections(Guid dataSourceId)
        {
            var credential = GetCredential(dataSourceId);
            using (var client = new WebClient(credential))
            {
                var groups = client.GetMachineGroups().Result.ToDictionary(g => g.Id, g => g.Name);
                var result = groups.Values.Distinct().Select(name =>
                {
                    var group = ConnectionService.CreateConnectionInstance(ConnectionType.Group);
                    group.ID = ToGuid("group:" + name);
                    group.Name = name;
                    group.Group = name;
                    return group;
                }).ToList();

                foreach (var server in client.GetServers().Result)
                {
                    var connection = ConnectionService.CreateConnectionInstance(ConnectionType.Wayk);
                    connection.ID = server.Id;
                    connection.Name = string.IsNullOrEmpty(server.DisplayName) ? server.MachineName : server.DisplayName;
                    connection.Group = groups.TryGetValue(server.GroupId, out var groupName) ? groupName : string.Empty;
                    connection.Wayk.UseWaykDen = true;
                    connection.Wayk.DenAddress = credential.DenUri?.ToString();
                    connection.Wayk.WaykDenConnectionId = server.Id.ToString();
                    connection.Wayk.Host = server.MachineName;
                    result.Add(connection);
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Entries of a Den are the machines its agents registered: none can be saved here.
        /// </summary>
        public static bool ValidateConnection(Guid dataSourceId, Connection connection, out string message)
        {
            message = MsgResources.TheWaykDenDataSourceDoesNotSupportThatOperationOnThisConnectionType;
            return false;
        }

        public static bool SaveConnection(Guid dataSourceId, Connection connection)
        {
            throw new WaykDenException(MsgResources.TheWaykDenDataSourceDoesNotSupportThatOperationOnThisConnectionType);
        }

        public static bool DeleteConnection(Guid dataSourceId, Guid connectionId)
        {
            throw new WaykDenException(MsgResources.TheWaykDenDataSourceDoesNotSupportThatOperationOnThisConnectionType);
        }

        private static Credential GetCredential(Guid dataSourceId)
        {
            lock (credentials)
            {
                if (credentials.TryGetValue(dataSourceId, out var credential) && credential.IsAuthenticated)
                {
                    return credential;
                }
            }

            throw new WaykDenException("The Wayk Den data source is not signed in.");
        }

        /// <summary>
        /// The same text always gives the same ID, so entries keep their ID between loads.
        /// </summary>
        private static Guid ToGuid(string value)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)));
            }
        }
    }
}
