using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The door code data of a door code data entry.
    /// </summary>
    public class DataEntryDoorCodeValue
    {
        public string DoorCode { get; set; }

        public string DoorLocation { get; set; }

        public bool IsProtected { get; set; }

        public string Note { get; set; }
    }
}
