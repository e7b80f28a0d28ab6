using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A document attached to an entry: its file, title and who changed it.
    /// </summary>
    public class AttachmentItem
    {
        public Guid ConnectionID { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        public ConnectionDisplayMode DisplayMode { get; set; }

        public DocumentConnection Document { get; set; } = new DocumentConnection();

        public string Filename { get; set; }

        public string GroupName { get; set; }

        public string HistoryID { get; set; }

        /// <summary>
        /// A new attachment has its own id at once: the data sources store it under that id.
        /// </summary>
        public Guid ID { get; set; } = Guid.NewGuid();

        public bool IsPrivate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ModifiedLoggedUsername { get; set; }

        public string ModifiedUsername { get; set; }

        public string Password { get; set; }

        public string PrivateSubType { get; set; }

        public Guid SecurityGroup { get; set; }

        public int Size { get; set; }

        public string Title { get; set; }
    }
}
