using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A system message of a data source that the user chose not to see again, kept by the hash of
    /// its text.
    /// </summary>
    [Serializable]
    public class IgnoredSystemMessageInfo
    {
        public IgnoredSystemMessageInfo()
        {
        }

        public IgnoredSystemMessageInfo(string dbID)
        {
            DBID = dbID;
        }

        public string DBID { get; set; }

        /// <summary>
        /// Hash of the ignored message.
        /// </summary>
        public string Message { get; set; }
    }
}
