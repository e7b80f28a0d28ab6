using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A kind of data entry with its category, name and image.
    /// </summary>
    public class DataEntryConnectionTypeInfo
    {
        public DataEntryConnectionType DataEntryConnectionType { get; set; }

        public string SubConnectionType { get; set; }
    }
}
