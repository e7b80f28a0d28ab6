/*
 * Reports whether a refresh happened and carries the connections it produced, either as an array
 * or as a one-item array; Connection gives the first entry.
 */
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    public class RefreshConnectionResult
    {
        /// <summary>
        /// Leaves Connections null, so Connection returns null.
        /// </summary>
        public RefreshConnectionResult(bool result)
        {
            HasRefreshed = result;
        }
        
        public RefreshConnectionResult(bool result, Connection[] connections)
        {
            HasRefreshed = result;
            Connections = connections;
        }

        public RefreshConnectionResult(bool result, Connection connection)
        {
            HasRefreshed = result;
            // Even a null connection is wrapped into a one-element array, so Connection then
            // returns that null element rather than taking the empty check.
            Connections = new[] { connection };
        }

        public Connection Connection
        {
            get
            {
                if (ArrayUtils.IsNullOrEmpty(this.Connections))
                {
                    return null;
                }

                return this.Connections[0];
            }
        }

        public Connection[] Connections { get; private set; }

        public bool HasRefreshed { get; private set; }
    }
}
