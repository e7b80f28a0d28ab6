using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Which server log messages to list; a criterion left null or empty does not filter.
    /// </summary>
    [Serializable]
    public class LogServerFilter
    {
        public int? Category { get; set; }

        public DateTime? FromDate { get; set; }

        public int? MessageType { get; set; }

        public string RepositoryID { get; set; }

        /// <summary>
        /// Found in the message or its title.
        /// </summary>
        public string Text { get; set; }

        public DateTime? ToDate { get; set; }

        public string UserName { get; set; }
    }
}
