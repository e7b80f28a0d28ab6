/*
 * Describes the command-line session tool and turns such an entry into a quick-script message. A
 * .bat file named in the command line is inlined as script text, and the arguments that follow it
 * are sent separately.
 */
using System.IO;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class CommandLineSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public CommandLineSessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_CommandLine, SessionToolConnectionType.CommandLine, SvgNames.CommandLine)
    {
    }

    public override bool IsQuickScriptSupported => true;

    public override BaseSessionToolRunner CreateRunner()
    {
        return new CommandLineSessionToolRunner();
    }

    public override QuickScriptMessage GetQuickScriptMessage(Connection connection)
    {
        var message = new QuickScriptMessage();

        // Entries that use shell execute are sent as Run, and all others as a plain command line.
        message.Type = connection.Cmd.UseShellExecute ? QuickScriptMessage.QuickScriptMessageType.Run : QuickScriptMessage.QuickScriptMessageType.CommandLine;

        var commandLine = connection.CommandLine;
        var args = string.Empty;

        // For example, C:\s\go.bat -v splits into C:\s\go.bat and -v. The path is
        // variable-expanded, and if the file exists its contents replace the command line.
        if (ParseCommandLine(".bat", ref commandLine, ref args))
        {
            var scriptPath = VariableManager.ExpandVariables(commandLine);
            if (File.Exists(scriptPath))
                message.CommandLine = File.ReadAllText(scriptPath);
            else
            {
                // When the batch file is missing, the original command line is sent whole and the
                // split arguments are cleared so they are not sent twice.
                message.CommandLine = connection.CommandLine;
                args = string.Empty;
            }
        }
        else
            message.CommandLine = connection.CommandLine;

        message.Arguments = args;
        message.RunAsAdministrator = connection.Cmd.RunAsAdministrator;
        message.UseDefaultWorkingDirectory = connection.Cmd.UseDefaultWorkingDirectory;
        message.WorkingDirectory = connection.CommandLineWorkingDirectory;
        // The console is kept open only in the ConsoleNoClose mode.
        message.KeepOpen = connection.Cmd.ExecutionMode == CommandLineExecutionMode.ConsoleNoClose;

        return message;
    }
}
