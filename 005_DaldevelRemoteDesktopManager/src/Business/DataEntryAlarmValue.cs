using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The alarm code data of an alarm data entry.
    /// </summary>
    public class DataEntryAlarmValue
    {
        public string AlarmCode { get; set; }

        public string Employee { get; set; }

        public string EmployeeCode { get; set; }

        public bool IsProtected { get; set; }

        public string Note { get; set; }
    }
}
