using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.Protocols
{
    /// <summary>
    /// The outcome of one queued command of a file transfer client, found by the id the command
    /// returned.
    /// </summary>
    public class TransferResult
    {
        /// <summary>
        /// One entry of a folder listing.
        /// </summary>
        public struct ListItem
        {
            public string Name { get; set; }

            public bool IsDirectory { get; set; }

            public long Size { get; set; }

            public DateTime? LastModified { get; set; }
        }

        public IntPtr Id { get; set; }

        public ResultType CommandType { get; set; }

        public CompletionCode Result { get; set; }

        /// <summary>
        /// The entries of a List command.
        /// </summary>
        public ListItem[] List { get; set; }

        /// <summary>
        /// The entries a Stat command describes (their Name is the full path).
        /// </summary>
        public ListItem[] Details { get; set; }
    }
}
