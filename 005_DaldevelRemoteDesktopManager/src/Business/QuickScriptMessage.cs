/*
 * Describes a command carried inside a jump message: what to run, its arguments and working
 * directory, its kind, and several on/off options.
 */
using System.ComponentModel;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Obfuscation]
    public class QuickScriptMessage
    {
        public enum QuickScriptMessageType
        {
            Run = 0,
            CommandLine = 1,
            PowerShell = 2,
            Message = 3,
        }

        /// <summary>
        /// These defaults match the DefaultValue attributes, so an untouched instance writes none
        /// of these values; JumpMessage checks CommandLine to decide whether to serialize the
        /// script at all.
        /// </summary>
        public QuickScriptMessage()
        {
            Arguments = string.Empty;
            CommandLine = string.Empty;
            WorkingDirectory = string.Empty;
            Type = QuickScriptMessageType.Run;
        }

        [DefaultValue("")]
        public string Arguments { get; set; }

        [DefaultValue("")]
        public string CommandLine { get; set; }

        [DefaultValue(false)]
        public bool KeepOpen { get; set; }

        [DefaultValue(false)]
        public bool NoProfile { get; set; }

        [DefaultValue(false)]
        public bool RunAsAdministrator { get; set; }

        [DefaultValue(QuickScriptMessageType.Run)]
        public QuickScriptMessageType Type { get; set; }

        [DefaultValue(false)]
        public bool UseDefaultWorkingDirectory { get; set; }
        
        [DefaultValue("")]
        public string WorkingDirectory { get; set; }
      
    }
}
