using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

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
