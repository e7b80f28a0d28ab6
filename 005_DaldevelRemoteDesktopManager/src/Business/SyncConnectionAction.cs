/*
 * Outcome of one synchronizer run, fixed at construction: the source entry plus connections to
 * add, delete, expire, move and update.
 */
using System.Collections.Generic;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SyncConnectionAction
    {
        private readonly List<Connection> deletedConnections = new List<Connection>();
        private readonly List<Connection> expiredConnections = new List<Connection>();
        private readonly List<Connection> movedConnections = new List<Connection>();
        private readonly List<Connection> newConnections = new List<Connection>();
        private readonly List<Connection> updatedConnections = new List<Connection>();

        /// <summary>
        /// Arrays are copied into private lists, and null or empty arguments leave the matching
        /// list empty, so later changes to the caller's arrays don't affect this object.
        /// </summary>
        public SyncConnectionAction(Connection source, Connection[] newConnections, Connection[] deletedConnections, Connection[] expiredConnections, Connection[] movedConnections, Connection[] updatedConnections)
        {
            Source = source;

            if (!ArrayUtils.IsNullOrEmpty(newConnections))
            {
                this.newConnections.AddRange(newConnections);
            }

            if (!ArrayUtils.IsNullOrEmpty(deletedConnections))
            {
                this.deletedConnections.AddRange(deletedConnections);
            }

            if (!ArrayUtils.IsNullOrEmpty(expiredConnections))
            {
                this.expiredConnections.AddRange(expiredConnections);
            }

            if (!ArrayUtils.IsNullOrEmpty(movedConnections))
            {
                this.movedConnections.AddRange(movedConnections);
            }

            if (!ArrayUtils.IsNullOrEmpty(updatedConnections))
            {
                this.updatedConnections.AddRange(updatedConnections);
            }
        }

        /// <summary>
        /// Each read returns a new array; editing it leaves the stored list unchanged, though the
        /// Connection objects themselves are shared.
        /// </summary>
        public Connection[] DeletedConnections => deletedConnections.ToArray();

        public Connection[] ExpiredConnections => expiredConnections.ToArray();

        public Connection[] MovedConnections => movedConnections.ToArray();

        public Connection[] NewConnections => newConnections.ToArray();

        public Connection Source { get; private set; }

        public Connection[] UpdatedConnections => updatedConnections.ToArray();
    }
}
