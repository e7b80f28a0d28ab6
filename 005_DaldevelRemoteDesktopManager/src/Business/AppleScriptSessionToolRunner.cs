/*
 * Runs an AppleScript tool by turning the tool connection's command line into an osascript call
 * and passing it to the command-line connector. The passed connection is changed in place.
 */
using System;
using System.IO;
using Daldevel.RemoteDesktopManager;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business;

public class AppleScriptSessionToolRunner : BaseSessionToolRunner
{
    public override ToolExecuteResult Execute(Connection sessionToolConnection, Connection session)
    {
        // An embedded script is first saved to a new GUID-named file under the temp directory,
        // which gives osascript a path to read.
        if (sessionToolConnection.Script.IsEmbeddedScript)
        {
            var tempName = Guid.NewGuid().ToString();
            tempName = FileUtils.Combine(FileService.TempDirectory, tempName);
            File.WriteAllText(FileService.GetFullPath(tempName), sessionToolConnection.Script.EmbeddedScript);
            sessionToolConnection.CommandLine = tempName;
        }

        // For example, a path p with Arguments -x becomes osascript, then p passed through
        // EnsureQuote, then -x.
        sessionToolConnection.CommandLine = string.Format("{0} {1} {2}", "osascript", sessionToolConnection.CommandLine.EnsureQuote(), sessionToolConnection.Script.Arguments);

        var cmdTypeDescriptor = new CommandLineConnectionTypeDescriptor();
        var executor = ConnectorFactory.ConnectorForConnectionTypeDescriptor(cmdTypeDescriptor);

        var result = executor.Connect(sessionToolConnection);
        if (result is null)
            return null;
        return new ToolExecuteResult(result.Process);
    }
}
