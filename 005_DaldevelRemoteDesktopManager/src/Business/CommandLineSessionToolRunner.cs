/*
 * Runs a command-line tool by passing its connection to the connector the factory returns for a
 * new CommandLineConnectionTypeDescriptor. The started process is wrapped in the result, and a
 * null connect result gives null.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business;

public class CommandLineSessionToolRunner : BaseSessionToolRunner
{
    public override ToolExecuteResult Execute(Connection sessionToolConnection, Connection session)
    {
        var cmdTypeDescriptor = new CommandLineConnectionTypeDescriptor();
        var executor = ConnectorFactory.ConnectorForConnectionTypeDescriptor(cmdTypeDescriptor);

        var result = executor.Connect(sessionToolConnection);
        if (result is null)
            return null;
        return new ToolExecuteResult(result.Process);
    }
}
