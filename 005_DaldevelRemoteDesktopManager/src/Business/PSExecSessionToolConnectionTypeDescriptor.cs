/*
 * Describes the PsExec session tool. It registers an installation-path entry for psexec.exe, is
 * hidden by default and supplies no runner. It supports quick scripts by sending its command line
 * as a Run message.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class PSExecSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public PSExecSessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_PSExec, SessionToolConnectionType.PsExec, SvgNames.PSExec)
    {
        // Unlike the other installation entries, this one has an empty default folder, so no
        // default location is supplied.
        InstallationPathInfoList.Add(new InstallationPathInfo(string.Empty, APPLICATION_NAME, Daldevel.RemoteDesktopManager.ConnectionType.SessionTool,
                                                              "PSExecInstallationPath", string.Empty, APPLICATION_FILE_NAME, "Sysinternal PSTools - PSExec", string.Empty, "http://technet.microsoft.com/en-us/sysinternals/bb896649",
                                                              SvgNames.PSExec, false, false, false, null));
        // This is set after the base constructor runs, because that constructor makes every tool
        // Visible.
        DefaultVisibility = MacroScriptToolVisibility.Hidden;
    }

    public const string APPLICATION_FILE_NAME = "psexec.exe";
    public const string APPLICATION_NAME = "PSExec";

    public override bool IsQuickScriptSupported => true;

    public override BaseSessionToolRunner CreateRunner()
    {
        return null;
    }

    public override QuickScriptMessage GetQuickScriptMessage(Connection connection)
    {
        // The whole command line is sent without splitting. The console always stays open, and the
        // default working directory is used whenever none is set.
        return new QuickScriptMessage
        {
            Type = QuickScriptMessage.QuickScriptMessageType.Run,
            CommandLine = connection.CommandLine,
            RunAsAdministrator = connection.Cmd.RunAsAdministrator,
            UseDefaultWorkingDirectory = string.IsNullOrEmpty(connection.CommandLineWorkingDirectory),
            WorkingDirectory = connection.CommandLineWorkingDirectory,
            KeepOpen = true,
        };
    }
}
