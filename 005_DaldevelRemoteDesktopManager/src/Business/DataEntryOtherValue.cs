using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The data of a data entry of the other kind.
    /// </summary>
    public class DataEntryOtherValue
    {
        public bool IsProtected { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
