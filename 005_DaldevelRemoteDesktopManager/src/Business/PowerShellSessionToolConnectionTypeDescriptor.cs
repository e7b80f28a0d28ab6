/*
 * Describes the remote PowerShell session tool, which is hidden by default. Its quick-script
 * message is built the same way as in PowerShellLocalSessionToolConnectionTypeDescriptor; only the
 * type value, name and icon differ.
 */
using System.IO;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class PowerShellSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public PowerShellSessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_PowerShell, SessionToolConnectionType.PowerShell, SvgNames.PowerShellRemote)
    {
        DefaultVisibility = MacroScriptToolVisibility.Hidden;
    }

    public const string APPLICATION_FILE_NAME = "powershell.exe";
    public const string APPLICATION_NAME = "PowerShell";

    public override bool IsQuickScriptSupported => true;

    public override BaseSessionToolRunner CreateRunner()
    {
        return null;
    }

    public override QuickScriptMessage GetQuickScriptMessage(Connection connection)
    {
        var message = new QuickScriptMessage();

        message.Type = QuickScriptMessage.QuickScriptMessageType.PowerShell;

        var commandLine = connection.PowerShell.Command;
        // The raw command is the fallback text when neither a readable script file nor an embedded
        // script applies.
        message.CommandLine = commandLine;

        var args = string.Empty;

        // For example, with "C:\x y\r.ps1" -v the leading quote is skipped, the path C:\x y\r.ps1
        // is expanded and read, and -v becomes the arguments.
        if (ParseCommandLine(".ps1", ref commandLine, ref args))
        {
            var scriptPath = VariableManager.ExpandVariables(commandLine);
            // A missing file clears the arguments, since the command that is kept already contains
            // them.
            if (File.Exists(scriptPath))
                message.CommandLine = File.ReadAllText(scriptPath);
            else
                args = string.Empty;
        }
        else if (connection.PowerShell.IsEmbeddedScript)
            message.CommandLine = connection.PowerShell.EmbeddedScript;

        message.Arguments = args;
        message.RunAsAdministrator = connection.PowerShell.RunAsAdministrator;
        message.UseDefaultWorkingDirectory = string.IsNullOrEmpty(connection.CommandLineWorkingDirectory);
        message.WorkingDirectory = connection.CommandLineWorkingDirectory;
        // The console stays open only when NoExit is set.
        message.KeepOpen = connection.PowerShell.NoExit;

        return message;
    }
}
