/*
 * Resolves the private key of a connection that may borrow it from another connection through
 * PrivateKeyConnectionID, following such links through the data source until a connection with no
 * link is reached, whose own key is returned. ApplyPrivateKey stores the resolved key on the
 * connection and drops its link.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PrivateKeyManager
    {
        public static void ApplyPrivateKey(Connection connection)
        {
            if (connection == null)
                return;

            if (string.IsNullOrEmpty(connection.PrivateKeyConnectionID))
                return;

            // The key is resolved before the link is cleared below, because resolution reads
            // PrivateKeyConnectionID; once cleared, later calls return early and the key set here
            // is used.
            var privateKey = ResolvePrivateKey(connection);
            ConnectionTypeManager.SetPrivateKey(connection, privateKey);
            connection.PrivateKeyConnectionID = string.Empty;
        }

        public static DataPrivateKey ResolvePrivateKey(Connection connection)
        {
            // A fresh set for each call, so a cycle is detected only within one resolution.
            return ResolvePrivateKeyFollowing(connection, new HashSet<string>());
        }

        private static DataPrivateKey ResolvePrivateKeyFollowing(Connection connection, HashSet<string> visitedIds)
        {
            if (connection == null)
                return null;

            // Each linked connection is followed in turn until one has no link; its own key is
            // returned. A link cycle yields no key.
            if (string.IsNullOrEmpty(connection.PrivateKeyConnectionID))
                return ConnectionTypeManager.GetPrivateKey(connection, false);
            // Only linked IDs are recorded, not the starting connection: if A links to B and B to
            // A, B and then A are added, then B repeats and null is returned.
            if (!visitedIds.Add(connection.PrivateKeyConnectionID))
                return null;
            return ResolvePrivateKeyFollowing(EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PrivateKeyConnectionID), visitedIds);
        }

        public static DataPrivateKey ResolvePrivateKey(Connection connection, string privateKeyConnectionId)
        {
            if (connection == null)
                return null;

            // The given ID replaces the connection's own link, and a non-empty ID resolves through
            // that target's links, so the connection itself is only checked for null.
            if (string.IsNullOrEmpty(privateKeyConnectionId))
                return ConnectionTypeManager.GetPrivateKey(connection, false);
            else
                return ResolvePrivateKey(EngineCurrencyManager.DataSourceEngine.FindConnection(privateKeyConnectionId));
        }

        public static bool SupportPrivateKey(Connection connection)
        {
            if (connection == null)
                return false;

            if (ConnectionTypeManager.Find(connection).SupportPrivateKey)
                return true;

            // A PowerShell connection whose credentials are set to LocalPrivateKey supports a key
            // even when its type does not.
            if (connection.ConnectionType == ConnectionType.PowerShell && connection.Credentials.CredentialType == CredentialResolverConnectionType.LocalPrivateKey)
                return true;

            return false;
        }
    }
}
