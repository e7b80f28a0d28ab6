/*
 * A CustomConnectionResult subclass with no added members; it passes all four constructor
 * arguments unchanged to its base.
 */
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    public class TeamViewerConnectionResult : CustomConnectionResult
    {
        public TeamViewerConnectionResult(ConnectionType connectionType, Connection connection, OpenConnectionMode openConnection, Process process) :
            base(connectionType, connection, openConnection, process)
        {
        }
    }
}
