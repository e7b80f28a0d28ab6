using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What an entry's embedded document is: its file name and size.
    /// </summary>
    public class EmbeddedDataInfo
    {
        public byte[] Data { get; set; }

        public string Path { get; set; }

        public string SubType { get; set; }
    }
}
