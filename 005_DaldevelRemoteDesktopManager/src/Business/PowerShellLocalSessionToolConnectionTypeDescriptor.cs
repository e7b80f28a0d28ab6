/*
 * Describes the local PowerShell session tool and builds quick-script messages from its PowerShell
 * settings. A referenced .ps1 file or an embedded script is inlined as the message text.
 */
using System.IO;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class PowerShellLocalSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public PowerShellLocalSessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_PowerShellLocal, SessionToolConnectionType.PowerShellLocal, SvgNames.PowerShell)
    {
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
        message.CommandLine = commandLine;

        var args = string.Empty;

        // A command containing .ps1 takes precedence over the embedded script. For example,
        // C:\s\a.ps1 -n 2 reads a.ps1, if it exists after variable expansion, and sends -n 2 as
        // the arguments.
        if (ParseCommandLine(".ps1", ref commandLine, ref args))
        {
            var scriptPath = VariableManager.ExpandVariables(commandLine);
            // If the file is missing, the message keeps the full original command and the split
            // arguments are cleared so they are not sent twice.
            if (File.Exists(scriptPath))
                message.CommandLine = File.ReadAllText(scriptPath);
            else
                args = string.Empty;
        }
        else if (connection.PowerShell.IsEmbeddedScript)
            message.CommandLine = connection.PowerShell.EmbeddedScript;

        message.Arguments = args;
        message.RunAsAdministrator = connection.PowerShell.RunAsAdministrator;
        // A null or empty working directory means the default one is used.
        message.UseDefaultWorkingDirectory = string.IsNullOrEmpty(connection.CommandLineWorkingDirectory);
        message.WorkingDirectory = connection.CommandLineWorkingDirectory;
        message.KeepOpen = connection.PowerShell.NoExit;

        return message;
    }
}
