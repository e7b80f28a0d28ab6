namespace Client.Views.Controls.WaykNow
{
    public enum WaykRemoteExecutionType
    {
        AppleScript,
        BASH,
        Batch,
        CMD,
        Command,
        PowerShell,
        Process,
        Run,
        Shell,
        StartProcess,
        Wayk,
        Cmd = CMD
    }
}
