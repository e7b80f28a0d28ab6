using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// What closing a session adds to its log entry.
    /// </summary>
    public class UpdateLogEntryEntity
    {
        public int? ActiveTime { get; set; }

        public int CloseMode { get; set; }

        public string ClosePrompt { get; set; }

        public DateTime DateTime { get; set; }

        public bool HasSessionRecording { get; set; }

        public string ResultID { get; set; }

        public string UserName { get; set; }
    }
}
