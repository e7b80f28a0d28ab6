using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Whether an entry may be edited, and why not.
    /// </summary>
    public class CanEditResult
    {
        public bool Result { get; set; }
    }
}
