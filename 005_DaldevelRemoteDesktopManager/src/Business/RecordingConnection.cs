using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of recording entries, kept on the entry.
    /// </summary>
    public class RecordingConnection
    {
        public string CustomFileName { get; set; }

        public bool CustomPromptForName { get; set; }

        public string Destination { get; set; }

        public SessionRecordingDirectoryMode DirectoryMode { get; set; }

        public SessionRecordingFileNameMode FileNameMode { get; set; }

        public SessionRecordingMode Mode { get; set; }

        public SessionRecordingTarget SessionRecordingTarget { get; set; }
    }
}
