/*
 * A ConnectionResult subclass that adds no members of its own; all four arguments, including the
 * given Process, go straight to the base constructor.
 */
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    public class CustomConnectionResult : ConnectionResult
    {
        public CustomConnectionResult(ConnectionType connectionType, Connection connection, OpenConnectionMode openConnection, Process process) :
            base(connectionType, connection, openConnection, process)
        {
        }
    }
}
