using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One of the kinds of a data entry (it can be of several), with its data.
    /// </summary>
    public class DataEntryConnectionTypeInfo
    {
        public DataEntryConnectionTypeInfo()
        {
        }

        public DataEntryConnectionTypeInfo(DataEntryConnectionType dataEntryConnectionType, string subConnectionType = null)
        {
            DataEntryConnectionType = dataEntryConnectionType;
            SubConnectionType = subConnectionType ?? string.Empty;
        }

        public DataEntryConnectionType DataEntryConnectionType { get; set; }

        public string SubConnectionType { get; set; } = string.Empty;

        public string Data { get; set; }

        /// <summary>
        /// Data of the kind kept in the older format, until it is moved to the entry's own lists.
        /// </summary>
        public string SafeData { get; set; }
    }
}
