namespace Client.Views.Controls.WaykNow
{
    public enum WaykRemoteExecutionType
    {
        AppleScript,
        BASH,
        Batch,
        CMD,
        Cmd,
        Command,
        PowerShell,
        Process,
        Run,
        Shell,
        StartProcess,
        Wayk
    }
}
