namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One event of an entry (before or after opening, before closing): what it does (a shell
    /// command, a script file, a message, a macro or a copy to the clipboard) and how.
    /// </summary>
    public class ConnectionEventInfo
    {
        public string CommandLine { get; set; }

        public string CopyToClipboard { get; set; }

        public ConnectionEventType EventType { get; set; }

        public string MacroScriptConnectionID { get; set; }

        /// <summary>
        /// Seconds to wait after the command.
        /// </summary>
        public int Pause { get; set; }

        public string PromptMessage { get; set; }

        public bool RunAsAdmin { get; set; }

        public bool RunIn64Bits { get; set; }

        public string ScriptFileName { get; set; }

        /// <summary>
        /// Seconds to wait for the command to end.
        /// </summary>
        public int Timeout { get; set; }

        public bool UseDefaultWorkingDirectory { get; set; }

        public int WaitBeforeStart { get; set; }

        public bool WaitForExit { get; set; }
    }
}
