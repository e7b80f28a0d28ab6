using System;
using System.Linq;
using Daldevel.Protocols;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.WebDav
{
    /// <summary>
    /// A WebDAV command's outcome; its listing entries are objects, null when not found.
    /// </summary>
    public class WebDavResult : TransferResult
    {
        public new class ListItem
        {
            public string Name { get; set; }

            public bool IsDirectory { get; set; }

            public long Size { get; set; }

            public DateTime? LastModified { get; set; }
        }

        public new ListItem[] List => base.List?.Select(x => new ListItem { Name = x.Name, IsDirectory = x.IsDirectory, Size = x.Size, LastModified = x.LastModified }).ToArray();
    }
}
