namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The type of a session tool (script, macro, command line, ...).
    /// </summary>
    public enum SessionToolConnectionType
    {
        AppleScript = 0,
        AutoHotKey = 1,
        AutoIt = 2,
        CommandLine = 3,
        DatabaseQuery = 4,
        JavaScript = 5,
        Jitbit = 6,
        Macro = 7,
        MacroScript = 8,
        PowerShell = 9,
        PowerShellLocal = 10,
        PowershellCore = 11,
        PsExec = 12,
        PuppetManifest = 13,
        PuppetScriptBlock = 14,
        SSHCommandLine = 15,
        SSHCommandLineSessionTool = 16,
        SshKeyGen = 17,
        Template = 18,
        VBScript = 19,
        WASPPowerShell = 20,
        WMI = 21,
        Wake_On_Lan = 22,

        // Other names for the same types.
        Powershell = PowerShell
    }
}
