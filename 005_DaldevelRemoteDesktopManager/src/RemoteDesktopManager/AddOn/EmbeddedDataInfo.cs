using System;
using System.Collections.Generic;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// What an entry's embedded document is: its file name and size.
    /// </summary>
    public class EmbeddedDataInfo
    {
        public EmbeddedDataInfo()
        {
        }

        public EmbeddedDataInfo(string path, string subType)
        {
            Path = path;
            SubType = subType;
        }

        public byte[] Data { get; set; }

        public string Path { get; set; }

        public string SubType { get; set; }
    }
}
